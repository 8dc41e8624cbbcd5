// Stand-in for the app store (billing). Not a store: it has no products and no prices, and every
// purchase and restore comes back unpaid. Only a test's own call may make it answer paid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Billing
{
    public static class AppStore
    {
        static bool _answersPaid;
        static readonly List<string> Owned = new List<string>();

        /// <summary>For tests only: makes the store answer paid, or unpaid again with nothing owned.</summary>
        public static void AnswerPaidForTests(bool paid)
        {
            _answersPaid = paid;
            if (!paid) Owned.Clear();
        }

        public static string GetPrice(string productId) => null;

        public static void Purchase(string productId, Action<string, bool> onResult)
        {
            Console.WriteLine($"[store] buy {productId}: " + (_answersPaid ? "paid" : "not paid"));
            if (_answersPaid) Owned.Add(productId);
            onResult(productId, _answersPaid);
        }

        public static void Restore(Action<string[]> onRestored)
        {
            Console.WriteLine($"[store] restore: {Owned.Count} purchase(s)");
            onRestored(Owned.ToArray());
        }
    }
}

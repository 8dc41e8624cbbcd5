// Stand-in for the EZObjectPools plug-in. Not its code: a pool of copies of its template.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EZObjectPools
{
    public class EZObjectPool : MonoBehaviour
    {
        public GameObject Template;
        readonly List<GameObject> _objects = new List<GameObject>();

        /// <summary>Hands out an inactive copy, made active at the position; a new copy when all are in use.</summary>
        public bool TryGetNextObject(Vector3 pos, Quaternion rot, out GameObject obj)
        {
            obj = _objects.FirstOrDefault(o => o != null && !o.activeSelf);
            if (obj == null)
            {
                obj = Instantiate(Template, transform);
                obj.SetActive(false);
                _objects.Add(obj);
            }
            obj.transform.position = pos;
            obj.transform.rotation = rot;
            obj.SetActive(true);
            return true;
        }
    }
}

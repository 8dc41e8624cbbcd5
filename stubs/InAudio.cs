// Stand-in for the InAudio sound engine. Not InAudio's code: there is no audio device, so what
// plays, stops and how loud the music is are printed.
using System;
using UnityEngine;

/// <summary>A sound asset.</summary>
public class InAudioNode : UnityEngine.Object
{
    public InAudioNode(string name) { this.name = name; }
}

/// <summary>A music asset.</summary>
public class InMusicGroup : UnityEngine.Object
{
    public InMusicGroup(string name) { this.name = name; }
}

public static class InAudioLeanTween
{
    public enum LeanTweenType { easeInOutQuad }
}

public static class InAudio
{
    public static void Play(GameObject emitter, InAudioNode node) => Console.WriteLine($"[sound] {node.name}");

    public static void Stop(GameObject emitter, InAudioNode node) => Console.WriteLine($"[sound] {node.name} stopped");

    public static class Music
    {
        public static void Play(InMusicGroup group) => Console.WriteLine($"[music] {group.name} playing");
        public static void Stop(InMusicGroup group) => Console.WriteLine($"[music] {group.name} stopped");
        public static void Pause(InMusicGroup group) => Console.WriteLine($"[music] {group.name} paused");

        public static void FadeVolume(InMusicGroup group, float volume, float duration, InAudioLeanTween.LeanTweenType ease) =>
            Console.WriteLine($"[music] {group.name} volume {volume}");
    }
}

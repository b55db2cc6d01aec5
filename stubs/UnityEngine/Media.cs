// Stand-in for the Unity engine's rendering and audio (not the engine itself): colours and materials
// hold their values for the host to print, and a sound that plays is printed as a line in place of a
// sound device.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Material : Object
    {
        public Color color;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine("sound " + clip.name + " from " + gameObject.name);
        }

        public void Stop() => isPlaying = false;
    }
}

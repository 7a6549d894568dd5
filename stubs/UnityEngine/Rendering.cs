// Stand-in for the Unity engine: what renders and animates. Nothing is drawn; each keeps its
// state so a test can read it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32,
        DontSave = 52, HideAndDontSave = 61
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with the name asked for; Unity gives null when no shader by
        /// that name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            this.shader = source.shader;
            this.color = source.color;
            this.renderQueue = source.renderQueue;
            this.name = source.name;
            this.keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public int renderQueue { get; set; } = -1;

        public void EnableKeyword(string keyword)
        {
            this.keywords.Add(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return this.keywords.Contains(keyword);
        }
    }

    public class Renderer : Component
    {
        private Material instance;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        /// <summary>
        /// The renderer's own copy of its material, made on first use, as in Unity.
        /// </summary>
        public Material material
        {
            get
            {
                if (this.instance == null && this.sharedMaterial != null)
                {
                    this.instance = new Material(this.sharedMaterial);
                    this.sharedMaterial = this.instance;
                }
                return this.instance;
            }
            set
            {
                this.instance = value;
                this.sharedMaterial = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public enum ParticleSystemSimulationSpace
    {
        Local, World, Custom
    }

    /// <summary>
    /// Keeps its particles; Emit adds them at the system's place, and nothing moves them.
    /// </summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }
        }

        public class MainModule
        {
            public int maxParticles { get; set; } = 1000;

            public ParticleSystemSimulationSpace simulationSpace { get; set; } = ParticleSystemSimulationSpace.Local;
        }

        private readonly List<Particle> alive = new List<Particle>();

        public MainModule main { get; } = new MainModule();

        public int particleCount => this.alive.Count;

        public void Emit(int count)
        {
            for (int i = 0; i < count && this.alive.Count < this.main.maxParticles; i++)
            {
                this.alive.Add(new Particle { position = this.main.simulationSpace == ParticleSystemSimulationSpace.World ? this.transform.position : Vector3.zero, remainingLifetime = 5 });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, this.alive.Count);
            this.alive.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            this.alive.Clear();
            this.alive.AddRange(new ArraySegment<Particle>(particles, 0, size));
        }
    }

    public enum WrapMode
    {
        Once, Loop, PingPong, Default, ClampForever
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        /// <summary>
        /// The tangents are not kept: the curve is straight between keys.
        /// </summary>
        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value)
        {
        }
    }

    /// <summary>
    /// A curve through its keys, straight between them and flat beyond the ends.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            if (this.keys.Length == 0)
            {
                return 0;
            }
            if (time <= this.keys[0].time)
            {
                return this.keys[0].value;
            }
            for (int i = 1; i < this.keys.Length; i++)
            {
                if (time <= this.keys[i].time)
                {
                    var a = this.keys[i - 1];
                    var b = this.keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return this.keys[this.keys.Length - 1].value;
        }
    }

    public class AnimationClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>
    /// The legacy animation player: keeps its clips and which one plays.
    /// </summary>
    public class Animation : Behaviour
    {
        private readonly System.Collections.Generic.Dictionary<string, AnimationClip> clips = new System.Collections.Generic.Dictionary<string, AnimationClip>();

        public string playing { get; private set; }

        public void AddClip(AnimationClip clip, string name)
        {
            this.clips[name] = clip;
        }

        public bool Play(string name)
        {
            // The name is recorded even when no clip has it; Unity plays nothing in that case,
            // though it too returns false.
            this.playing = name;
            return this.clips.ContainsKey(name);
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        public string stringParameter { get; set; }

        public float floatParameter { get; set; }

        public int intParameter { get; set; }
    }

    public enum SendMessageOptions
    {
        RequireReceiver, DontRequireReceiver
    }

    /// <summary>
    /// Nothing simulates the body here: velocity changes only when set, and useGravity has no
    /// effect, unlike Unity's physics.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public Vector3 velocity { get; set; }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);

        public float matchWidthOrHeight { get; set; }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// A script of the old networking layer; here it runs as a plain script.
    /// </summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Always true in this stub; in Unity it is true only on the object of the player on this
        /// machine.
        /// </summary>
        public bool isLocalPlayer => true;
    }
}

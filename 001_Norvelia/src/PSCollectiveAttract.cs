/*
 * Takes live particles from the attached system in random batches and moves each from where it was
 * captured toward the target over attractTime, shaped by attractCurve. A timer spaces the batches:
 * initialDelay first, then a short random delay. Once a batch would take every free particle, all
 * are taken, and with disableOnEmpty the timer is set so high that no further batches start.
 * Captured particles are tracked by array index and dropped once their remaining lifetime at
 * capture has passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PSCollectiveAttract : MonoBehaviour {

	[System.Serializable]
	public class ParticleRef {
		public int id;
		public float lifeTime, startTime;
		public Vector3 startPosition;
	}
	private ParticleSystem system;
	private ParticleSystem.Particle[] particles;
	public Transform target;
	public bool disableOnEmpty = true;
	public float initialDelay = 0.5f;
	public float midDelayMin = 0.01f, midDelayMax = 0.02f;
	public float attractTime = 1;
	public AnimationCurve attractCurve;
	public int particlesPerCycleMin = 35, particlesPerCycleMax = 45;
	private List<ParticleRef> linked = new List<ParticleRef>();
	private float timer;

	private void Awake() {
		system = GetComponent<ParticleSystem> ();
		particles = new ParticleSystem.Particle[system.main.maxParticles];
		timer = initialDelay;
	}

	private void Update() {
		// Dropping expired links frees those indexes for later batches.
		for (int i = linked.Count - 1; i >= 0; --i) {
			if (Time.time - linked [i].startTime > linked [i].lifeTime) {
				linked.RemoveAt (i);
			}
		}

		if (system == null || target == null)
			return;

		int count = system.GetParticles (particles);

		if (timer > 0f) {
			timer -= Time.deltaTime;
		}

		if (timer <= 0f) {

			var free = new List<int> ();
			// Only the live particles, the first count slots, can be captured.
			for (int i = 0; i < count; ++i) {
				bool skip = false;
				foreach (var link in linked) {
					if (link.id == i) {
						skip = true;
						break;
					}
				}
				if (!skip) {
					free.Add(i);
				}
			}

			// The int Range excludes its maximum, hence the +1; defaults give 35 to 45 particles.
			int toRelease = UnityEngine.Random.Range (particlesPerCycleMin, particlesPerCycleMax+1);
			if (toRelease >= free.Count) {
				foreach (var freeParticle in free) {
					AddToLinked (particles [freeParticle], freeParticle);
				}
				timer = (disableOnEmpty) ? float.MaxValue : UnityEngine.Random.Range (midDelayMin, midDelayMax);
			} else {
				while (toRelease > 0) {
					var pick = UnityEngine.Random.Range (0, free.Count);
					AddToLinked (particles [free [pick]], free[pick]);
					free.RemoveAt (pick);
					--toRelease;
				}
				timer = UnityEngine.Random.Range (midDelayMin, midDelayMax);
			}

		}
			

		foreach (var link in linked) {
			var dif = link.startPosition - target.position;
			float m = dif.magnitude;
			dif.Normalize ();

			float step = Mathf.Min((Time.time - link.startTime) / attractTime, 1);
			// Example: captured 10 units away with a curve value of 0.25, the particle sits 7.5
			// units from the target on its starting line; a value of 1 puts it on the target.
			Vector3 inter = target.position + dif * (m - attractCurve.Evaluate(step) * m);
			// Links store world positions, so for local simulation they are mapped back into this
			// transform's space.
			if (system.main.simulationSpace == ParticleSystemSimulationSpace.Local) {
				particles [link.id].position = transform.InverseTransformPoint (inter);
			} else {
				particles [link.id].position = inter;
			}
			// Debug lines are drawn for the particle at index 0 only.
			if (link.id == 0) {
				Debug.DrawLine (inter, link.startPosition, Color.blue);
				Debug.DrawLine (inter - Vector3.up * 2, inter + Vector3.up * 2, Color.black);

				Debug.DrawLine (target.position, inter , Color.red);
				Debug.DrawLine (target.position, link.startPosition, Color.white);
			}
		}
		system.SetParticles (particles, count);
	}

	public void AddToLinked(ParticleSystem.Particle particle, int id) {
		var newLink = new ParticleRef ();
		newLink.id = id;
		newLink.startTime = Time.time;
		newLink.lifeTime = particle.remainingLifetime;
		if (system.main.simulationSpace == ParticleSystemSimulationSpace.Local) {
			newLink.startPosition = transform.TransformPoint (particle.position);
		} else {
			newLink.startPosition = particle.position;
		}
		linked.Add (newLink);
	}
}

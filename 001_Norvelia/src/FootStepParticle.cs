/*
 * Emits particles when an animation event calls FootPrintParticle.
 */
using UnityEngine;

public class FootStepParticle : MonoBehaviour {

    public ParticleSystem system;

    public int MinAmount = 1;
    public int MaxAmount = 1;


	void FootPrintParticle(AnimationEvent ae) {

        // Random.Range's integer upper bound is exclusive, so +1 makes MaxAmount reachable; 1 and
        // 1 emits exactly one.
        if( system )
		    system.Emit (Random.Range(MinAmount, MaxAmount + 1));
	}

}

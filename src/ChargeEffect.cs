/*
 * EndCharge stops new particles on the attached ParticleSystem; Charge does nothing.
 */
using UnityEngine;

public class ChargeEffect : MonoBehaviour {

    public void Charge() {
    }

    public void EndCharge() {
        var emission = GetComponent<ParticleSystem>().emission;
        emission.enabled = false;
    }

}

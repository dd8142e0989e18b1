/*
 * Adds each instance to the static all list. On its first LateUpdate, and whenever
 * BouncyCastle.main changes to another non-null castle, it restores the renderer's original shared
 * materials and applies that castle's theme. Only the materials captured the first time are kept,
 * so themes never stack on one another.
 */
using System.Collections.Generic;
using UnityEngine;

public class CastleMaterial : MonoBehaviour {

    void Start() {
        all.Add(this);
    }

    void OnDestroy() {
        if(all.Contains(this)) {
            all.Remove(this);
        }
    }

    public static List<CastleMaterial> all = new List<CastleMaterial>();

    [HideInInspector]
    public bool updated;
    BouncyCastle currentCastle;

    Material[] oldMaterials;

	void LateUpdate () {
        if(!updated || BouncyCastle.main != currentCastle) {
            if(BouncyCastle.main != null) {
                currentCastle = BouncyCastle.main;
                if(!updated) {
                    updated = true;
                    oldMaterials = GetComponent<Renderer>().sharedMaterials;
                }
                if(oldMaterials != null) {
                    GetComponent<Renderer>().sharedMaterials = oldMaterials;
                }
                if(BouncyCastle.main.themeID > 0) {
                    BouncyCastle.main.ApplyTheme(GetComponent<Renderer>());
                }
            }
        }
	}
}

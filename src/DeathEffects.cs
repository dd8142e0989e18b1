/*
 * Death effects join a shared list on Awake and attach to a dying object when Activate is called
 * with it. The subclasses parent themselves to the player's head or root, swap face or body
 * textures, or shrink the object away along a curve. CleanUp undoes reversible changes and runs
 * from ClearAllEffects and again from OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class DeathEffect : MonoBehaviour {
    public static List<DeathEffect> all = new List<DeathEffect>();

    /// <summary>
    /// Destroy takes effect at the end of the frame, so OnDestroy's removal does not alter the list
    /// during this loop.
    /// </summary>
    public static void ClearAllEffects() {
        foreach(DeathEffect effect in all) {
            effect.CleanUp();
            Destroy(effect.gameObject);
        }
        all.Clear();
    }

    void Awake() {
        all.Add(this);
    }

    public abstract void Activate(Transform obj);

    public virtual void CleanUp() {}

    void OnDestroy() {
        if(all.Contains(this)) {
            all.Remove(this);
        }
        // ClearAllEffects has already called CleanUp, so overrides must tolerate a second call, as
        // TextureSwapEffect does with its initialized flag.
        CleanUp();
    }
}

public class HelmetEffect : DeathEffect {

    public override void Activate(Transform obj) {
        Transform headNode = obj.GetComponent<Player>().headNode;
        // Passing false keeps the local values, which are then reset so the helmet sits on the
        // head at unit scale.
        transform.SetParent(headNode, false);
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
    }
}

public class FaceSwapEffect : DeathEffect {

    public Texture2D texture;

    public override void Activate(Transform obj) {
        Transform headNode = obj.GetComponent<Player>().headNode;
        transform.SetParent(headNode, false);
        MeshRenderer r = headNode.GetComponentInChildren<MeshRenderer>();
        // Reading material gives this renderer its own material instance, so other objects sharing
        // the material keep their texture.
        r.material.mainTexture = texture;
    }
}

public class ReplaceEffect : DeathEffect {

	void Start () {

    }

    public override void Activate(Transform obj) {
    }
}

public class TextureSwapEffect : DeathEffect {

    public List<Texture> baseTextures = new List<Texture>();
    public List<Texture> replacementTextures = new List<Texture>();

    public Texture oldDeathTexture;

    bool initialized;

    public override void Activate(Transform obj) {
        transform.parent = obj;
        var p = obj.GetComponent<Player>();
        Texture t = null;
        // Textures are matched by name, and the last match wins; with no match nothing changes,
        // but initialized is still set.
        for(int i = 0; i < baseTextures.Count; i++) {
            if(baseTextures[i].name == p.renderers[0].material.mainTexture.name) {
                t = replacementTextures[i];
            }
        }
        if(t != null) {
            // The current body texture is parked in deathTexture; CleanUp puts it back on the
            // renderer and then restores the previous deathTexture.
            oldDeathTexture = p.deathTexture;
            p.deathTexture = p.renderers[0].material.mainTexture;
            p.renderers[0].material.mainTexture = t;
        }
        initialized = true;
    }

    public override void CleanUp() {
        if(initialized) {
            var p = transform.parent.GetComponent<Player>();
            if(p.renderers.Count > 0) {
                p.renderers[0].material.mainTexture = p.deathTexture;
            }
            else {
                print("TextureSwapEffect error: " + p.gameObject.name);
            }
            p.deathTexture = oldDeathTexture;
            initialized = false;
        }
    }
}

public class ShrinkEffect : DeathEffect {

    public AnimationCurve scaleCurve;

    Transform obj;
    float t;

    void Start() {
        
    }

    void Update() {
        if(obj != null) {
            t += Time.deltaTime;
            // The time of the curve's last key is the shrink duration, after which the object is
            // destroyed.
            if(t >= scaleCurve[scaleCurve.length-1].time) {
                Destroy(obj.gameObject);
            }
            else {
                float s = scaleCurve.Evaluate(t);
                obj.transform.localScale = Vector3.one * s;
            }
        }
    }

    public override void Activate(Transform obj) {
        this.obj = obj;
        // Disabling the Player and making every Rigidbody kinematic keeps scripts and physics from
        // fighting the scaling.
        if(obj.GetComponent<Player>()) {
            obj.GetComponent<Player>().enabled = false;
        }
        foreach(Rigidbody r in obj.GetComponentsInChildren<Rigidbody>(true)) {
            r.isKinematic = true;
        }
    }

}

public class TrailEffect : DeathEffect {

    public override void Activate(Transform obj) {
        transform.parent = obj;
    }
}

/*
 * Animates a face by showing one cell of a texture atlas at a time. The animated frame field picks
 * the cell, and Update pushes its offset and scale to the material whenever frame's integer part
 * changes. Atlases are built once per object name and shared through a static dictionary. At
 * random intervals an idle clip plays on animation layer 1, or a death clip after Die.
 */
using System.Collections.Generic;
using UnityEngine;

public class Face : MonoBehaviour {

    public float blinkChance;

    public string[] animations;

    public Texture2D[] textures;

    public float frame;
    float nextAnimTime = 0f;
    Rect[] rects;
    Renderer r;

    public Vector2 stateChangeInterval = new Vector2(2f, 3f);
    public bool stateChangeEnabled = true;
    float nextStateChangeTime = 2f;

    bool initialized;

    int lastFrame = 0;
    public bool isDead;
    public string[] deathFaces;
    public class AtlasData {
        public Texture2D tex;
        public Rect[] rects;

        public AtlasData(Texture2D[] textures) {
            print("Face: " + textures.Length);
            if(textures.Length > 1) {
                tex = new Texture2D(1024, 1024);
                // PackTextures returns normalized rects in input order, inside an atlas of at most
                // 1024 pixels per side.
                rects = tex.PackTextures(textures, 0, 1024, true);
            }
            else {
                tex = textures[0];
                rects = new Rect[16];
                int index = 0;
                // A single texture is read as a 4×4 sheet, row by row from the top; index 5 is x =
                // 1, y = 2, giving the rect (0.25, 0.5, 0.25, 0.25).
                for(int y = 3; y >= 0; y--) {
                    for(int x = 0; x < 4; x++) {
                        rects[index] = new Rect(x * (1f/4f), y * (1f/4f), 1f/4f, 1f/4f);
                        index++;
                    }
                }
            }
        }
    }
    static Dictionary<string, AtlasData> atlasDict = new Dictionary<string, AtlasData>();


    void Start() {
        Init();
    }

    void Init() {
        if(!initialized) {
            initialized = true;
            // The key is the GameObject name, so objects with the same name share whichever atlas
            // was built first.
            if(atlasDict.ContainsKey(name)) {
                rects = atlasDict[name].rects;
            }
            else {
                atlasDict[name] = new AtlasData(textures);
                rects = atlasDict[name].rects;
            }
            r = GetComponent<Renderer>();
            r.material.mainTexture = atlasDict[name].tex;
            SetTexture(0);
        }
    }

    public void SetTexture(int texID) {
        // Calling Init here lets SetTexture work even when it is called before Start.
        Init();
        r.material.mainTextureOffset = new Vector2(rects[texID].xMin, rects[texID].yMin);
        r.material.mainTextureScale = new Vector2(rects[texID].width, rects[texID].height);
    }

    public void Die() {
        isDead = true;
        // A zero countdown makes the next Update pick a death face right away, provided state
        // changes are enabled.
        nextStateChangeTime = 0f;
    }

    void Update() {
        if(stateChangeEnabled) {
            nextStateChangeTime -= Time.deltaTime;
            if(nextStateChangeTime <= 0f) {
                nextStateChangeTime = Random.Range(stateChangeInterval.x, stateChangeInterval.y);
                string anim = animations[Random.Range(0, animations.Length)];
                if(isDead && deathFaces.Length > 0) {
                    anim = deathFaces[Random.Range(0, deathFaces.Length)];
                }
                GetComponent<Animation>()[anim].layer = 1;
                GetComponent<Animation>().Play(anim);
            }
        }
        
        // Frame is truncated, so 2.9 still shows cell 2.
        if((int)frame != lastFrame) {
            lastFrame = (int)frame;
            SetTexture(lastFrame);
        }
    }

    
}

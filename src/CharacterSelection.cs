/*
 * Runs a horizontally scrolled character picker with a second carousel for hats, and keeps the
 * chosen character, gender and per-character hat in static fields that other code reads without an
 * instance. Static Init builds the unlock lists from PlayerPrefs once. Start then creates one
 * display object per accessory and per character, spaced `spacing` units apart, and Update turns
 * mouse drags and taps into a scroll position, snaps it to a slot and moves the focused item to
 * focusedObjectNode or onto a character's head. Hat mode is read from the hat button being hidden,
 * so EnableHatMode and Hide switch modes by toggling UI objects. Hide either saves the choice to
 * PlayerPrefs or restores the values Show recorded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CharacterSelection : MonoBehaviour {
	/// <summary>
	/// Set in Awake; static helpers such as ShowUnlockFX reach the live picker's objects through
	/// it.
	/// </summary>
	private static CharacterSelection main;

	public static int charID = 0;
	public enum Gender { Male, Female }
	public static Gender playerGender = Gender.Male;

	private float scrollMomentum;
	public float scrollDampening = 3;
	private Vector2 scrollLimits = new Vector2(0, 0);
	/// <summary>
	/// Real slots lie at zero or below: slot n sits at -n * spacing, and scrollLimits runs from
	/// -(count-1) * spacing up to 0. The starting 5000 is far past the upper limit, so the row
	/// eases in from the side as the target and clamp pull it back.
	/// </summary>
	private float scrollPos = 5000;
	private float lastScrollPos = 5000;
	private float lastHatScrollPos = 5000;
	/// <summary>
	/// A positive value, set to 1 while dragging, means no target, and momentum and snapping drive
	/// the scroll. Zero or negative values name a slot to glide to.
	/// </summary>
	private float targetScrollPos = 1;
	private Vector3 mouseDownStart = Vector3.zero;
	private Vector3 lastMousePos = Vector3.zero;
	private float mouseDownTime;

	public Button doneButton;
	public Toggle maleToggle;
	public Toggle femaleToggle;
	private List<Transform> characters = new List<Transform>();
	private Transform selectedObject;
	public Transform charListNode;
	public Transform hatListNode;
	public Transform focusedObjectNode;

	/// <summary>
	/// Static and shared with GenerateCharacter, which treats any head object found in this list as
	/// the carousel's own hat. Null accessories add null entries, so indices keep matching
	/// UIManager.Accessories.
	/// </summary>
	private static List<Transform> hats = new List<Transform>();
	private List<string> hatNames = new List<string>();
	private Transform selectedHat;
	private Transform lastHat;
	public Button hatButton;

	public GameObject shadow;
	public GameObject unlockPFX;

	public Text charNameText;

	public Text levelText;
	public float spacing = 200f;

	public GameObject priceText;

	private bool hiding;

	/// <summary>
	/// Per-character hat choice: an accessory index, or -1 for an explicit "no hat". A missing key
	/// means the character's default hat applies.
	/// </summary>
	private static Dictionary<int, int> charHats = new Dictionary<int, int>();

	private List<GameObject> maleFaces = new List<GameObject>();
	private List<GameObject> femaleFaces = new List<GameObject>();

	private static List<int> charUnlocks = new List<int>(); // tracks unlocked characters
	private static List<int> hatUnlocks = new List<int>(); // tracks unlocked hats

	public static Player SelectedCharacter {
		get {
			if (charID >= 0 && charID < UIManager.PlayerChars.Count) {
				// Returns the Player on the prefab, not on a spawned instance, and null when
				// charID is out of range.
				return UIManager.PlayerChars [charID].prefab.GetComponent<Player> ();
			}
			return null;
		}
	}

	public static int Hat {
		get {
			// -2 marks "no stored choice" and is distinct from -1, "no hat".
			return charHats.ContainsKey (charID) ? charHats [charID] : -2;
		}
		set {
			charHats [charID] = value;
		}
	}

	void Awake() {
		main = this;
		Init ();
	}

	private static bool initialized = false;

	/// <summary>
	/// The body runs once, and only after UIManager.PlayerChars exists, so Awake, Start and
	/// CharIsLocked can all call it. A character is unlocked when its "character_" counter is above
	/// zero. Hats from index 1 up are unlocked when their PlayerPrefs flag is set or when no
	/// character uses them as a default hat. Index 0 is never added, and HatIsLocked never treats
	/// it as locked.
	/// </summary>
	public static void Init(){
		if (!initialized && UIManager.PlayerChars != null) {
			initialized = true;
			List<int> existingHats = new List<int> ();
			for (int i = 0; i < UIManager.PlayerChars.Count; i++) {
				if (!existingHats.Contains (UIManager.PlayerChars [i].hat)) {
					existingHats.Add (UIManager.PlayerChars [i].hat);
				}

				if (!charUnlocks.Contains (i) && PlayerPrefs.GetInt ("character_" + UIManager.PlayerChars [i].Name, 0) > 0) {
					charUnlocks.Add (i);
				}
			}

			for (int i = 1; i < UIManager.Accessories.Count; i++) {
				if (!hatUnlocks.Contains (i)) {
					if (PlayerPrefs.GetInt ("hat" + i, 0) > 0) {
						hatUnlocks.Add (i);
					} else if (!existingHats.Contains (i)) {
						hatUnlocks.Add (i);
					}
				}
			}
		}
	}

	void Start () {
		Init ();
		if (playerGender == Gender.Female) {
			maleToggle.gameObject.SetActive (false);
		} else {
			femaleToggle.gameObject.SetActive (false);
		}
		// With spacing 200 and charID 3, the row glides to -600.
		targetScrollPos = -charID * spacing;
		InitHats ();
		InitCharacters ();
		// The lower bound is the last slot; the upper bound stays 0, the first slot.
		scrollLimits.x = -(characters.Count - 1) * spacing;
	}

	/// <summary>
	/// Can be called again. On later calls each existing object is re-dressed in place through
	/// GenerateCharacter, which is how SetGender re-skins the row, and only the selected
	/// character's name label is refreshed. The first call creates each object, adds a shadow,
	/// freezes its scripts and places it at index * spacing under charListNode.
	/// </summary>
	private void InitCharacters(){
		for (int i = 0; i < UIManager.PlayerChars.Count; i++) {
			Transform charObject;
			if (characters.Count > i) {
				charObject = CharacterSelection.GenerateCharacter (i, characters [i]).transform;
				UpdateLockStatus (i, charObject);

				// Layer 5 is Unity's built-in UI layer.
				charObject.transform.SetLayer (5);
				if(selectedObject == characters[i]){
					string name = charObject.gameObject.name;
					// A non-empty gender-specific display name replaces the object name.
					if (playerGender == CharacterSelection.Gender.Female && !string.IsNullOrEmpty (UIManager.PlayerChars [i].femaleName)) {
						name = UIManager.PlayerChars [i].femaleName;
					} else if (playerGender == CharacterSelection.Gender.Male && !string.IsNullOrEmpty (UIManager.PlayerChars [i].maleName)) {
						name = UIManager.PlayerChars [i].maleName;
					}
					charNameText.text = name;
				}
			} else {
				charObject = CharacterSelection.GenerateCharacter (i).transform;
				if (shadow) {
					GameObject go = Instantiate (shadow);
					go.transform.SetParent (charObject, false);
					// Drops the shadow just below the character's origin.
					go.transform.position -= new Vector3 (0,.03f,0);
				}

				CharacterSelection.DisablePlayerScripts(charObject);

				int index = characters.Count;
				UpdateLockStatus (index, charObject);
				charObject.parent = charListNode;
				charObject.localPosition = new Vector3 (index * spacing, 0, 0);
				charObject.localScale = new Vector3 (92, 92, 92);
				characters.Add (charObject);
				charObject.transform.SetLayer (5);
			}


		}
	}

	/// <summary>
	/// Keeps showcase models still: head look off, every rigidbody (inactive ones included)
	/// kinematic, and the Player component off. The root needs a Player component.
	/// </summary>
	public static void DisablePlayerScripts(Transform t){
		if (t.GetComponentInChildren<SimpleHeadLook>())
			t.GetComponentInChildren<SimpleHeadLook> ().enabled = false;
		foreach(Rigidbody r in t.GetComponentsInChildren<Rigidbody>(true)){
			r.isKinematic = true;
		}
		t.GetComponent<Player>().enabled = false;
	}

	/// <summary>
	/// Creates one display copy of each accessory at i * spacing under hatListNode, at 92x scale
	/// and turned 180 degrees about Y. Locked hats are greyed out.
	/// </summary>
	private void InitHats(){
		hats.Clear ();
		for (int i = 0; i < UIManager.Accessories.Count; i++) {
			if (hats.Count <= i) {
				Transform hatTransform = null;
				if (UIManager.Accessories [i] != null) {
					hatTransform = GameObject.Instantiate (UIManager.Accessories [i]).transform;
					hatTransform.transform.SetLayer (5);
					hatTransform.parent = hatListNode;
					hatTransform.localRotation = Quaternion.Euler (0, 180, 0);
					hatTransform.localPosition = new Vector3 (i * spacing, 0, 0);
					hatTransform.localScale = new Vector3 (92, 92, 92);
					// Drops Unity's "(Clone)" suffix, so the name equals the prefab's name, which
					// RemoveExistingHat matches by prefix.
					hatTransform.gameObject.name = UIManager.Accessories [i].name;
					UpdateHatLockStatus (i, hatTransform);

					hatNames.Add (hatTransform.gameObject.name);
				}
				hats.Add (hatTransform);
			}
		}
	}

	/// <summary>
	/// Dresses character i, either on a new instance of its prefab or on the existing transform t.
	/// It strips every head object except a carousel hat currently worn, then swaps meshes and
	/// textures whose names match the other gender's assets, then attaches a face (the given one or
	/// a new copy). If no carousel hat was kept, it attaches the hat from charHats or the
	/// character's default.
	/// </summary>
	public static GameObject GenerateCharacter(int i, Transform t = null, GameObject face = null){
		UIManager.CharData c = UIManager.PlayerChars [i];
		if (t == null) {
			t = Instantiate (c.prefab).transform;
		} 
		Player p = t.GetComponent<Player> ();
		p.EnableAnimation (true);
		if (p.trail != null) {
			p.trail.gameObject.SetActive (false);
		}
		t.gameObject.name = c.prefab.name;

		bool hatFound = false;
		// ToArray copies the list so entries can be removed while looping.
		foreach (Transform child in p.headObjects.ToArray ()) {
			if (!hats.Contains (child)) {
				p.headObjects.Remove (child);
				GameObject.Destroy (child.gameObject);
			} else {
				hatFound = true;
			}
		}

		if (playerGender == Gender.Female) {
			if (c.femaleMesh != null) {
				foreach (SkinnedMeshRenderer smr in t.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
					// Only renderers showing the male mesh, matched by mesh name, are switched.
					if (smr.sharedMesh != null && smr.sharedMesh.name == c.maleMesh.name) {
						smr.sharedMesh = c.femaleMesh;
					}
				}	
			}
			if (c.femaleTexture != null) {
				foreach (SkinnedMeshRenderer smr in t.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
					if (smr.material.mainTexture != null && smr.material.mainTexture.name == c.maleTexture.name) {
						smr.material.mainTexture = c.femaleTexture;
					}
				}	
			}

			if (face != null) {
				AttachHeadObject (p, face);
			} else if (c.femaleFace != null && p.headNode != null) {
				AttachHeadObject (p, Instantiate (c.femaleFace));
			}
		} else {
			if (c.maleMesh != null) {
				foreach (SkinnedMeshRenderer smr in t.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
					if (smr.sharedMesh != null && smr.sharedMesh.name == c.femaleMesh.name) {
						smr.sharedMesh = c.maleMesh;
					}
				}				
			}
			if (c.maleTexture != null) {
				foreach (SkinnedMeshRenderer smr in t.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
					if (smr.material.mainTexture != null && smr.material.mainTexture.name == c.femaleTexture.name) {
						smr.material.mainTexture = c.maleTexture;
					}
				}				
			}

			if (face != null) {
				AttachHeadObject (p, face);
			} else if (c.maleFace != null && p.headNode != null) {
				AttachHeadObject (p, Instantiate (c.maleFace));
			}
		}

		if (!hatFound) {
			// A stored -1 attaches nothing, and a stored index of 0 or more attaches a copy of
			// that accessory. Without a stored choice the default is used, and a default of 0
			// attaches nothing. Example: charHats[i] = 3 attaches Accessories[3]; with no entry
			// and a default of 2, Accessories[2] is attached.
			if (charHats.ContainsKey (i) && charHats [i] >= -1) {
				if (charHats [i] >= 0) {
					AttachHeadObject (p, Instantiate (UIManager.Accessories [charHats [i]]));
				}
			} else {
				if (UIManager.PlayerChars [i].hat > 0) {
					AttachHeadObject (p, Instantiate (UIManager.Accessories [UIManager.PlayerChars [i].hat]));
				}
			}
		}

		return t.gameObject;
	}

	/// <summary>
	/// Only unlists the object; it stays parented and alive.
	/// </summary>
	private static void RemoveHeadObject(Player p, GameObject obj){
		if (p.headObjects.Contains (obj.transform)) {
			p.headObjects.Remove (obj.transform);
		}
	}

	/// <summary>
	/// Does nothing for an object already listed. Otherwise the object is aligned to headNode
	/// before parenting so it carries no offset, and its local scale is reset to 1, dropping the
	/// 92x carousel scale.
	/// </summary>
	private static void AttachHeadObject(Player p, GameObject obj){
		if (!p.headObjects.Contains (obj.transform)) {
			obj.transform.position = p.headNode.position;
			obj.transform.rotation = p.headNode.rotation;
			obj.transform.parent = p.headNode;
			obj.transform.localScale = Vector3.one;
			p.headObjects.Add (obj.transform);
		}
	}


	/// <summary>
	/// Characters 0 and 1 are never locked; any other needs an entry from Init or UnlockCharacter.
	/// </summary>
	public static bool CharIsLocked(int charID){
		Init ();
		return charID > 1 && !charUnlocks.Contains (charID);
	}

	public static bool HatIsLocked(int hatID){
		return hatID > 0 && !hatUnlocks.Contains(hatID);
	}

	float AspectModifier(){
		// Averages the screen size against 800x600. At 1600x1200 the result is 2, so drag pixels
		// count half as much.
		return (Screen.width / 800f + Screen.height / 600f) * 0.5f;
	}

	/// <summary>
	/// Hat mode is detected by the hat button being hidden. Leaving hat mode restores the character
	/// UI and scroll position, and swaps the worn carousel hat for a fresh copy. Hide(false) in hat
	/// mode stops there. Otherwise the picker closes and either restores the charID and gender Show
	/// stored, or writes the character name, hat index (-1 for none) and gender to PlayerPrefs.
	/// </summary>
	public void Hide(bool saveChar = true){
		scrollMomentum = 0;
		// Update ignores the mouse until this runs out, so the click that called Hide is not also
		// handled as a carousel tap.
		timeoutPeriod = 0.5f;
		mouseDownTime = 0;
		bool hatMode = !hatButton.gameObject.activeSelf;
		if (hatMode){
			charNameText.gameObject.SetActive (true);
			charListNode.gameObject.SetActive (true);
			hatButton.gameObject.SetActive (true);
			levelText.gameObject.SetActive (true);
			scrollPos = lastScrollPos;
			if (charHats.ContainsKey(charID) && charHats[charID] >= 0) {
				Player p = selectedObject.GetComponent<Player> ();
				RemoveHeadObject (p, hats [charHats [charID]].gameObject);
				AttachHeadObject (p, Instantiate (hats [charHats [charID]].gameObject));
			}
		}
		if (saveChar || !hatMode) {
			if (doneButton.isActiveAndEnabled && doneButton.interactable) {
				// While hiding, Update stops changing charID and moves the models out of view.
				hiding = true;
				UIManager.HideCharSelect ();
			}

			if (!saveChar) {
				charID = lastCharID;
				playerGender = lastGender;
				hiding = true;
				UIManager.HideCharSelect ();
			} else {
				PlayerPrefs.SetString ("selectedChar", UIManager.PlayerChars [charID].Name);
				if (charHats.ContainsKey (charID) && charHats [charID] >= 0) {				
					PlayerPrefs.SetInt ("hatID", charHats [charID]);
				} else {
					PlayerPrefs.SetInt ("hatID", -1);
				}
				if (playerGender == Gender.Male) {
					PlayerPrefs.SetInt ("playerGender", ((int)Gender.Male));
				} else {
					PlayerPrefs.SetInt ("playerGender", ((int)Gender.Female));
				}
			}
		}
	}

	int lastCharID;
	Gender lastGender;

	/// <summary>
	/// Records the current choice so Hide(false) can restore it.
	/// </summary>
	public void Show(){		
		hiding = false;
		lastCharID = charID;
		lastGender = playerGender;
		lastFeatureAnimationTime = Time.time;
	}

	/// <summary>
	/// Flips gender according to which toggle is visible and swaps the toggles. InitCharacters is
	/// invoked by name after a short delay, so that method must keep its name.
	/// </summary>
	public void SetGender(bool isFemale){
		if (femaleToggle.gameObject.activeSelf) {
			playerGender = Gender.Male;
			maleToggle.gameObject.SetActive (true);
			femaleToggle.gameObject.SetActive (false);
		} else {
			playerGender = Gender.Female;
			femaleToggle.gameObject.SetActive (true);
			maleToggle.gameObject.SetActive (false);
		}

		Invoke ("InitCharacters", 0.01f);
	}

	float timeoutPeriod;
	float timeSkip;
	/// <summary>
	/// The hat button is not interactable while a locked character is focused, so hat mode cannot
	/// open for it. Opening hat mode hides the character UI, shows the hat list and removes the
	/// worn hat so the carousel copy can take its place.
	/// </summary>
	public void EnableHatMode(){
		scrollMomentum = 0;
		timeoutPeriod = 0.01f;
		mouseDownTime = 0;
		if (!hatButton.interactable) {
			return;
		}
		hatButton.gameObject.SetActive (false);
		scrollPos = lastHatScrollPos;
		hatListNode.gameObject.SetActive (true);
		charNameText.gameObject.SetActive (false);
		levelText.gameObject.SetActive (false);
		RemoveExistingHat ();
	}

	/// <summary>
	/// Jumps the hat carousel straight to the character's current hat: the stored choice, else the
	/// default, with negative values mapped to slot 0. It then removes head objects whose names
	/// start with that hat's name, which also catches "(Clone)" copies. Setting timeSkip to 1 lets
	/// Update's hat-list Lerp reach its target this frame.
	/// </summary>
	void RemoveExistingHat(bool destroy = true){
		int hatIndex = UIManager.PlayerChars [charID].hat;
		if (charHats.ContainsKey (charID)) {
			hatIndex = charHats[charID];
		}
		if (hatIndex < 0) {
			hatIndex = 0;
		}

		targetScrollPos = -hatIndex * spacing;
		scrollPos = targetScrollPos;
		timeSkip = 1;
		if (hatIndex > 0) {
			Player p = selectedObject.GetComponent<Player> ();
			foreach (Transform child in p.headObjects.ToArray ()) {
				if (child.gameObject.name.StartsWith (hats [hatIndex].gameObject.name)) {
					RemoveHeadObject (p, child.gameObject);
					if (destroy) {
						GameObject.Destroy (child.gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Greys out a locked item. Face and particle renderers get a greyscale transparent shader,
	/// other transparent renderers are hidden, and the rest get a greyscale shader. Renderers whose
	/// names start with "CharShadow" are skipped. ResetShader reverses each branch.
	/// </summary>
	void BlackOutObject(Transform t){
		foreach (Renderer r in t.GetComponentsInChildren<Renderer>()) {
			if (!r.name.StartsWith ("CharShadow")) {
				if (r.GetComponent<Face> ()) {
					r.material.shader = Shader.Find ("Custom/Greyscale Transparent");
					r.GetComponent<Face> ().SetTexture (FaceIndex.SUPER_FACE);
					r.GetComponent<Face> ().enabled = false;
				} else if (r.GetComponent<ParticleSystem> ()) {
					r.material.shader = Shader.Find ("Custom/Greyscale Transparent");
				} else if (r.material.shader.name.Contains ("Transparent")) {
					r.enabled = false;
				} else {
					r.material.shader = Shader.Find ("Custom/Greyscale");
				}
			}
		}
	}

	void UpdateHatLockStatus(int id, Transform t){
		if (HatIsLocked(id)) {
			BlackOutObject (t);
		}
	}

	void UpdateLockStatus(int id, Transform t){
		if (CharIsLocked (id)) {
			BlackOutObject (t);
		}
	}

	/// <summary>
	/// Reverses BlackOutObject branch by branch with fixed shaders, whatever the renderer used
	/// before.
	/// </summary>
	static void ResetShader(Transform t){
		foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true)) {
			if (!r.name.StartsWith ("CharShadow")) {
				if (r.GetComponent<Face> ()) {
					r.material.shader = Shader.Find ("Unlit/Transparent");
					r.GetComponent<Face> ().enabled = true;
				} else if (r.GetComponent<ParticleSystem> ()) {
					r.material.shader = Shader.Find ("Particles/Additive");
				} else if (r.material.shader.name.Contains ("Transparent")) {
					r.enabled = true;
				} else {
					r.material.shader = Shader.Find ("Custom/WrapLambert");
				}
			}
		}
	}

	static void UnlockCharEffects(int id, Transform t){
		ResetShader (t);
		t.gameObject.name = UIManager.PlayerChars [id].prefab.name;
	}

	/// <summary>
	/// The per-character PlayerPrefs counter rises on every call. Only an unlock that brings it to
	/// 1 bumps the global "unlockedChars" count and the achievement. The character's default hat is
	/// unlocked along with it, and visuals are left to ShowUnlockFX.
	/// </summary>
	public static void UnlockCharacter(int i){
		int charUnlockCount = PlayerPrefs.GetInt ("character_" + UIManager.PlayerChars [i].Name, 0);
		charUnlockCount++;
		PlayerPrefs.SetInt ("character_" + UIManager.PlayerChars [i].Name, charUnlockCount);
		if (!charUnlocks.Contains (i)) {
			if (charUnlockCount <= 1) {
				int unlockedChars = PlayerPrefs.GetInt ("unlockedChars", 0);
				PlayerPrefs.SetInt ("unlockedChars", unlockedChars + 1);
				SocialManager.IncrementAchievement (SocialManager.achievement_unlock_2_characters, 1);
			}
			charUnlocks.Add (i);
		}

		int hatIndex = UIManager.PlayerChars [i].hat;
		if (hatIndex > 0) {
			PlayerPrefs.SetInt ("hat" + hatIndex, 1);
			if (!hatUnlocks.Contains (hatIndex)) {
				hatUnlocks.Add (hatIndex);
			}
		}
	}

	/// <summary>
	/// Relies on InitHats having filled the static hats list, with a non-null entry at i.
	/// </summary>
	public static void UnlockHat(int i){
		PlayerPrefs.SetInt ("hat" + i, 1);
		if (!hatUnlocks.Contains (i)) {
			hatUnlocks.Add (i);
		}
		ResetShader (hats [i]);
	}

	/// <summary>
	/// Uses the live instance in main, so the picker must be open with characters built up to id.
	/// Restores shaders, plays the select animation, spawns unlockPFX under the character and
	/// ungreys its default hat.
	/// </summary>
	public static void ShowUnlockFX(int id){
		UnlockCharEffects (id, main.characters [id]);
		main.TriggerActiveCharEffects (main.characters [id]);
		GameObject.Instantiate(main.unlockPFX, main.characters[id]);

		int hatIndex = UIManager.PlayerChars [id].hat;
		if (hatIndex > 0) {
			ResetShader (hats [hatIndex]);
		}
	}

	/// <summary>
	/// In character mode the product ID is the character's Name. In hat mode it is "hat" plus the
	/// focused index, and slot 0 buys nothing. Example: spacing 200 and scrollPos -410 give (410 +
	/// 100) / 200 = 2.55, so hat 2.
	/// </summary>
	public void UnlockSelectedCharacter(){
		scrollMomentum = 0;
		timeoutPeriod = 0.5f;
		mouseDownTime = 0;
		if (hatButton.gameObject.activeSelf) {
			IAP.Purchaser.BuyProductID (UIManager.PlayerChars [charID].Name);
			UIManager.SendPurchaseStats (UIManager.PlayerChars [charID].Name);
		} else {
			int hatIndex = (int)Mathf.Clamp ((-scrollPos + spacing * .5f) / spacing, 0, UIManager.Accessories.Count - 1);
			if (hatIndex > 0) {
				IAP.Purchaser.BuyProductID ("hat" + hatIndex);
			}
		}
	}

	/// <summary>
	/// Re-enables the done and hat buttons and hides the price. Characters with a BaseCharSelect
	/// clip play it and then queue BaseIdleAnimation.
	/// </summary>
	void TriggerActiveCharEffects(Transform c){
		doneButton.gameObject.SetActive (true);
		hatButton.interactable = true;
		priceText.SetActive (false);
		foreach (Animation anim in c.GetComponentsInChildren<Animation> ()) {
			if (anim ["BaseCharSelect"] != null) {
				c.GetComponentInChildren<Animation> ().CrossFade ("BaseCharSelect", 0.15f);
				c.GetComponentInChildren<Animation> ().CrossFadeQueued ("BaseIdleAnimation", 0.15f);
			} else {
				anim.enabled = true;
			}
		}
	}

	/// <summary>
	/// The last match wins; an unknown name leaves charID unchanged.
	/// </summary>
	public static void Select(string charName){
		for (int i = 0; i < UIManager.PlayerChars.Count; i++) {
			UIManager.CharData c = UIManager.PlayerChars [i];
			if (c.Name == charName) {
				charID = i;
			}
		}
	}

	float lastFeatureAnimationTime;
	public string[] featureAnimations;

	/// <summary>
	/// Input is ignored while timeoutPeriod runs. Holding the button drags. Releasing handles taps,
	/// momentum decay, the glide to the target, edge clamping and snapping. Then the list for the
	/// active mode is positioned and the focused item chosen.
	/// </summary>
	void Update () {
		if (timeoutPeriod > 0) {
			timeoutPeriod -= Time.deltaTime;
		} else if (Input.GetMouseButton(0)) {
			// The press origin is recorded only on the button-down frame, and only while
			// mouseDownStart is zero; the release branch resets it.
			if (mouseDownStart.magnitude == 0 && Input.GetMouseButtonDown (0)) {
				mouseDownStart = Input.mousePosition;
				lastMousePos = Input.mousePosition;
				mouseDownTime = Time.time;
			}
			float motionDelta = Input.mousePosition.x - lastMousePos.x;
			// Momentum is this frame's horizontal pixel change, applied to scrollPos near the end
			// of Update.
			scrollMomentum = motionDelta;
			lastMousePos = Input.mousePosition;
			targetScrollPos = 1;
		} else {

			// A tap is a release above the bottom 21.5% of the screen, less than 5% of the screen
			// width from its start, within one second.
			if (Input.mousePosition.y > Screen.height * .215f && Vector3.Distance (mouseDownStart, Input.mousePosition) < Screen.width * .05f &&
				Time.time - mouseDownTime < 1) {
				// The tap's offset from screen centre in slots. With spacing 200 the factor is 5,
				// so a tap at 80% width gives 5 * 0.3 = 1.5, truncated to 1, and the target moves
				// one slot. Taps strictly between 40% and 60% give 0 and confirm through
				// Hide(true).
				int diff = (int)(1000 / spacing * ((Input.mousePosition.x / Screen.width) - .5f));
				if (diff == 0) {
					if (doneButton.isActiveAndEnabled) {
						Hide (true);
					}
				} else {
					targetScrollPos = scrollPos - diff * spacing;

					if (targetScrollPos < scrollLimits.x) {
						targetScrollPos = scrollLimits.x;
					} else if (targetScrollPos > scrollLimits.y) {
						targetScrollPos = scrollLimits.y;
					}
				}
			}
			mouseDownStart = Vector3.zero;

			// Lerp alone only approaches zero; the MoveTowards after it makes the value land
			// exactly. The same pairing is used throughout.
			scrollMomentum = Mathf.Lerp (scrollMomentum, 0, Time.deltaTime * scrollDampening);
			scrollMomentum = Mathf.MoveTowards (scrollMomentum, 0, Time.deltaTime * scrollDampening);

			// unclamps the characters
			if (targetScrollPos <= 0) {
				// Only a real target (zero or below) pulls the scroll; the free-scroll value 1
				// skips this.
				scrollPos = Mathf.Lerp (scrollPos, targetScrollPos, Time.deltaTime * 10);
				scrollPos = Mathf.MoveTowards (scrollPos, targetScrollPos, Time.deltaTime * 2);
			}
			// clamps the characters
			if (scrollPos < scrollLimits.x) {
				// Past either end, the row is pulled back at a softer rate.
				scrollPos = Mathf.Lerp (scrollPos, scrollLimits.x, Time.deltaTime * 5);
				scrollPos = Mathf.MoveTowards (scrollPos, scrollLimits.x, Time.deltaTime);
			} else if (scrollPos > scrollLimits.y) {
				scrollPos = Mathf.Lerp (scrollPos, scrollLimits.y, Time.deltaTime * 5);
				scrollPos = Mathf.MoveTowards (scrollPos, scrollLimits.y, Time.deltaTime);
			}

			// Once momentum is zero, the nearest slot becomes the resting point. With spacing 200
			// and scrollPos -250, id is 1 and offset -200.
			if (scrollMomentum == 0) {
				int id = (int)Mathf.Clamp ((-scrollPos + spacing * .5f) / spacing, 0, characters.Count);
				float offset = -id * spacing;
				scrollPos = Mathf.Lerp (scrollPos, offset, Time.deltaTime * 3);
				scrollPos = Mathf.MoveTowards (scrollPos, offset, Time.deltaTime);
			}
		}
		// Every 2.75 seconds a random feature clip plays on layer 1 over the selected character's
		// base animations. featureAnimations needs at least one entry once a character is
		// selected.
		if(Time.time - lastFeatureAnimationTime > 2.75f){
			lastFeatureAnimationTime = Time.time;
			if(selectedObject != null){
				string anim = featureAnimations[Random.Range(0, featureAnimations.Length)];
				foreach(Animation a in selectedObject.GetComponentsInChildren<Animation>()){
					if(a[anim] != null){
						a[anim].layer = 1;
						a.CrossFade(anim, 0.1f);
					}
				}
			}
		}
		// Scaling by AspectModifier keeps a drag of the same share of the screen moving about the
		// same distance at any resolution.
		scrollPos += scrollMomentum * 0.6f / AspectModifier ();
		// Character mode: the hat list slides up and deactivates past y 800, and the character row
		// eases to y -40.
		if (hatButton.gameObject.activeSelf) {
			if (hatListNode.gameObject.activeSelf) {
				hatListNode.localPosition = Vector3.MoveTowards (hatListNode.localPosition, new Vector3(lastHatScrollPos, 1000, -40), Time.deltaTime * 1900f);
				if (hatListNode.localPosition.y > 800) {
					hatListNode.gameObject.SetActive (false);
				}
			}
			float yPos = Mathf.Lerp (charListNode.localPosition.y, -40f, Time.deltaTime * 8);
			yPos = Mathf.MoveTowards (yPos, -40f, Time.deltaTime*8);

			charListNode.localPosition = new Vector3 (scrollPos, yPos, -40);


			// Focus changes only in free scroll or within half a slot of the target, so slots
			// passed during a glide trigger no selection effects.
			if (targetScrollPos > 0 || Mathf.Abs (scrollPos - targetScrollPos) < spacing * .5f) {
				if (!hiding) {
					charID = (int)Mathf.Clamp ((-scrollPos + spacing * .5f) / spacing, 0, characters.Count - 1);
				}
				for (int i = 0; i < characters.Count; i++) {
					Transform c = characters [i];
					if (i == charID) {
						// Runs once per change of focus: name label, then either active effects or
						// the locked state with the store price.
						if (selectedObject != c) {
							lastFeatureAnimationTime = Time.time;
							int charUnlocked = PlayerPrefs.GetInt ("character_" + UIManager.PlayerChars [i].Name, 0);
							string name = UIManager.PlayerChars [i].prefab.name;
							if (playerGender == CharacterSelection.Gender.Female && !string.IsNullOrEmpty (UIManager.PlayerChars [i].femaleName)) {
								name = UIManager.PlayerChars [i].femaleName;
							} else if (playerGender == CharacterSelection.Gender.Male && !string.IsNullOrEmpty (UIManager.PlayerChars [i].maleName)) {
								name = UIManager.PlayerChars [i].maleName;
							}
							charNameText.text = name;
							levelText.text = string.Empty;

							if(!CharIsLocked(i)){
								TriggerActiveCharEffects (c);
							}else {
								doneButton.gameObject.SetActive (false);
								hatButton.interactable = false;
								priceText.SetActive (true);

								Text priceInfo = priceText.GetComponentInChildren<Text> ();
								// The price is looked up by object name, which GenerateCharacter
								// set to the prefab name.
								priceInfo.text = IAP.Purchaser.GetProductPrice(c.gameObject.name);
							}
						}
						// The focused character moves under focusedObjectNode and eases to its
						// position, sinking 10 units while hiding.
						c.transform.parent = focusedObjectNode;
						Vector3 onGroundPos = focusedObjectNode.position;
						if (hiding) {
							onGroundPos.y -= 10;
						}
						c.position = Vector3.Lerp (c.position, onGroundPos, Time.deltaTime * 6);
						c.position = Vector3.MoveTowards (c.position, onGroundPos, Time.deltaTime * 2.5f);
					} else {
						foreach (Animation anim in c.GetComponentsInChildren<Animation> ()) {
							if (anim ["BaseIdlePose"] != null) {
								anim.CrossFade ("BaseIdlePose", .1f);
							} else if (!CharIsLocked(i)) {
								anim.enabled = true;
							} else {
								anim.enabled = false;
							}
						}
						// Other characters return to their row slots; while hiding, each is pushed
						// 1000 units out toward its own side.
						c.transform.parent = charListNode;
						Vector3 flatPos = new Vector3 (i * spacing, 0, 0);
						if (hiding) {
							if (c.position.x < 0) {
								flatPos.x -= 1000;
							} else {
								flatPos.x += 1000;
							}
						}
						c.localPosition = Vector3.Lerp (c.localPosition, flatPos, Time.deltaTime * 6);
						c.localPosition = Vector3.MoveTowards (c.localPosition, flatPos, Time.deltaTime * 2.5f);
					}
				}
				selectedObject = characters [charID];
			}
			lastScrollPos = scrollPos;
		} else {
			// Hat mode: the character row slides down and deactivates past y -1100.
			if (charListNode.gameObject.activeSelf) {
				charListNode.localPosition = Vector3.MoveTowards (charListNode.localPosition, new Vector3(lastScrollPos, -1200, -40), Time.deltaTime * 1900f);
				if (charListNode.localPosition.y < -1100) {
					charListNode.gameObject.SetActive (false);
				}
			}
			// timeSkip is 1 only right after RemoveExistingHat, which makes the Lerp factor at
			// least 1, so the list snaps in one frame.
			hatListNode.localPosition = Vector3.Lerp (hatListNode.localPosition, new Vector3(scrollPos, -50, -40), timeSkip+Time.deltaTime);
			hatListNode.localPosition = Vector3.MoveTowards (hatListNode.localPosition, new Vector3(scrollPos, -50, -40), Time.deltaTime * 1900f);
			lastHatScrollPos = scrollPos;
			if (selectedObject != null) {
				if (targetScrollPos > 0 || Mathf.Abs (scrollPos - targetScrollPos) < spacing * .5f) {
					// Same index formula as for characters, clamped to the accessory range.
					int hatNumber = (int)Mathf.Clamp ((-scrollPos + spacing * .5f) / spacing, 0, UIManager.Accessories.Count - 1);

					priceText.SetActive (HatIsLocked (hatNumber));
					// Focusing an unlocked hat stores it as the character's choice at once, and
					// slot 0 stores -1 (no hat). A locked hat hides the done button, shows its
					// price and leaves the stored choice unchanged.
					if (hatNumber > 0) {
						if (!HatIsLocked (hatNumber)) {
							charHats [charID] = hatNumber;
							doneButton.gameObject.SetActive (true);
						} else {
							doneButton.gameObject.SetActive (false);
							priceText.GetComponentInChildren<Text> ().text = IAP.Purchaser.GetProductPrice ("hat" + hatNumber);
						}
					} else {
						charHats[charID] = -1;
						doneButton.gameObject.SetActive (true);
					}

					Player p = selectedObject.GetComponent<Player> ();
					// The focused unlocked hat's carousel object moves onto the character's head
					// and eases to the head origin. Every other hat is unlisted and eased back to
					// its slot under hatListNode.
					for (int i = 0; i < hats.Count; i++) {
						Transform t = hats [i];
						if (t != null && i == hatNumber && !HatIsLocked(i)) {
							AttachHeadObject (p, t.gameObject);

							Vector3 hatPos = new Vector3 (0, 0, 0);
							t.localPosition = Vector3.Lerp (t.localPosition, hatPos, Time.deltaTime * 6);	
							t.localPosition = Vector3.MoveTowards (t.localPosition, hatPos, Time.deltaTime * 2.5f);	

							if (hiding) {
								hatPos = focusedObjectNode.position;
								hatPos.y -= 10;
								focusedObjectNode.position = Vector3.Lerp (focusedObjectNode.position, hatPos, Time.deltaTime * 6);
							}
						} else if (t != null) {
							RemoveHeadObject (p, t.gameObject);
							t.parent = hatListNode;
							Vector3 flatPos = new Vector3 (i * spacing, 0, 0);
							if (hiding) {
								if (t.position.x < 0) {
									flatPos.x -= 1000;
								} else {
									flatPos.x += 1000;
								}
							}
							t.localPosition = Vector3.Lerp (t.localPosition, flatPos, Time.deltaTime * 6);
							t.localPosition = Vector3.MoveTowards (t.localPosition, flatPos, Time.deltaTime * 2.5f);
						}
					}
				}
			}
		}
		// Clears the one-frame snap that RemoveExistingHat requested.
		timeSkip = 0;
	}
}

/*
 * Drives one character portrait on a dialogue stage. Update eases the anchored position toward a
 * target every frame and fades alpha in or out, while the public methods only set that target and
 * the flags. Initialize starts an Addressables atlas load whose callback fills in the sprite, and
 * the fade-in waits for that load to succeed. isAnimating, isExiting and isWaiting are shared
 * between the setters and Update, and together they decide whether Update moves, snaps, fades out
 * or hides the portrait. GetState and LoadState turn the portrait into a serializable State and
 * back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;
using UnityEngine.UI;

public class StageCharacter : MonoBehaviour
{
    [SerializeField] private Image characterImage;
    private RectTransform characterTransform;
    private bool isActiveOnStage = true;
    private string characterName = "";
    /// <summary>
    /// Sprite the Image holds before any atlas sprite is set; OnDisable puts it back.
    /// </summary>
    private Sprite emptySprite;
    private SpriteAtlas characterExpressions;
    private string currentExpression;
    private string assetKey;
    /// <summary>
    /// Atlas load handle; it stays at its default for names that Initialize skips, so the IsValid
    /// check in Update fails and no fade-in runs for them.
    /// </summary>
    AsyncOperationHandle<SpriteAtlas> asynchOperationHandle;
    /// <summary>
    /// Per-axis Lerp rates scaled by Time.deltaTime; at 60 fps speedX 3 covers 5% of the remaining
    /// x distance per frame, and speedY 12 covers 20% on y.
    /// </summary>
    [SerializeField] private float speedX = 3f;
    [SerializeField] private float speedY = 12f;
    /// <summary>
    /// Used both as the fade-out Lerp rate and as the number of seconds FadeInPlace waits.
    /// </summary>
    [SerializeField] private float fadeSpeed = 9f;
    /// <summary>
    /// While set, Update does not snap to the target, clear isAnimating or hide the portrait, so a
    /// fade can run without any movement.
    /// </summary>
    public bool isWaiting = false;
    public bool isAnimating = false;
    public bool isExiting = false;
    /// <summary>
    /// Where Update steers the portrait; setters change only this and leave the motion to Update.
    /// </summary>
    private Vector2 targetAnchoredPosition;

    private void Awake()
    {
        // Cached here because Initialize reads it, so Initialize must not run before Awake.
        characterTransform = GetComponent<RectTransform>();
        emptySprite = characterImage.sprite;
    }

    void Start()
    {

    }

    void Update()
    {
        if (isActiveOnStage)
        {
            // Lerp only approaches the target, so movement stops within 0.1 units and the else
            // branch snaps the rest.
            if (Vector2.Distance(characterTransform.anchoredPosition, this.targetAnchoredPosition) > 0.1f)
            {
                isAnimating = true;
                Vector2 animatedPos = characterTransform.anchoredPosition;
                animatedPos.x = Mathf.Lerp(animatedPos.x, this.targetAnchoredPosition.x, speedX * Time.deltaTime);
                animatedPos.y = Mathf.Lerp(animatedPos.y, this.targetAnchoredPosition.y, speedY * Time.deltaTime);
                characterTransform.anchoredPosition = animatedPos;
            }
            else
            {
                if (!isWaiting)
                {
                    characterTransform.anchoredPosition = this.targetAnchoredPosition;
                    isAnimating = false;

                    // An exit hides the portrait once it reaches its off-stage target; alpha is
                    // set to 0 outright, cutting any remaining fade short.
                    if (isExiting && characterImage.color.a > 0)
                    {
                        Deactivate();
                    }
                }
            }

            // Fade-out runs only while isAnimating is still true, that is, while sliding off-stage
            // or during the FadeInPlace wait; after that, Deactivate clears alpha.
            if (isExiting && isAnimating && characterImage.color.a > 0)
            {
                Color col = characterImage.color;
                col.a = Mathf.Lerp(col.a, 0, fadeSpeed * Time.deltaTime);
                characterImage.color = col;
            }
            else if (!isExiting)
            {
                // Fade in
                if (characterImage.color.a < 1 && asynchOperationHandle.IsValid() && asynchOperationHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    // Fade-in needs a successfully loaded atlas and runs whether or not the
                    // portrait is moving, at a fixed rate of 12 instead of fadeSpeed.
                    Color col = characterImage.color;
                    col.a = Mathf.Lerp(col.a, 1f, 12f * Time.deltaTime);
                    characterImage.color = col;
                }
            }
        }
    }

    public void Initialize(string characterName, string initialExpression = "default")
    {
        this.characterName = characterName;
        // Addressables key of the atlas: a name "x" gives "portraits/x". Sprites inside it are
        // looked up as portrait_<name>_<expression>.
        this.assetKey = "portraits/" + characterName;
        this.currentExpression = initialExpression;
        // The target starts at the current position, so a freshly initialized portrait does not
        // move.
        targetAnchoredPosition = characterTransform.anchoredPosition;

        // Names in this list get no atlas load; the same name appears with two apostrophe forms
        // because the comparison is exact.
        if (characterName != "barry" && characterName != "flicky" && characterName != "conductor's wife" && characterName != "conductor’s wife" && characterName != "everyone")
        {
            asynchOperationHandle = Addressables.LoadAssetAsync<SpriteAtlas>(assetKey);
            // The callback may fire later; it reads currentExpression at that time, so
            // SetExpression calls made before then still apply.
            asynchOperationHandle.Completed += SpriteAtlasLoaded;
        }
    }

    /// <summary>
    /// Rebuilds a portrait from a saved State: FaceDirection is written straight into the image's x
    /// scale, then the position is placed without animation and the speaking state is applied.
    /// </summary>
    public void Initialize(State state)
    {
        this.Initialize(state.Name, state.Expression);

        Vector3 imageScale = this.characterImage.transform.localScale;
        imageScale.x = state.FaceDirection;
        this.characterImage.transform.localScale = imageScale;

        SetPosition(state.xPosition);
        SetSpeaking(state.IsTalking);
    }

    public void Exit(string direction="")
    {
        // An exit slides 150 units off and fades out; "left" gives -150, "inplace" fades without
        // moving, and any other non-empty value keeps +150.
        float exitOffset = 150;
        if ((!string.IsNullOrEmpty(direction)))
        {
            if (direction == "left") exitOffset *= -1;
            else if (direction == "inplace")
            {
                StartCoroutine(FadeInPlace(true));
                return;
            }
        }
        else // No direction parameter
        {
            // With x near 0 the offset follows the image's x scale: scale 1 gives +150, scale -1
            // gives -150.
            if (Mathf.Approximately(targetAnchoredPosition.x, 0)) // Not  horizontally positioned (using flip), keep facing direction towards exit
            {
                exitOffset *= characterImage.transform.localScale.x;
            }
            else // Has position, exit opposite
            {
                // A portrait at x = -200 gets target -350; one at 200 gets 350.
                if (targetAnchoredPosition.x < 0) exitOffset *= -1;
            }
        }

        // The offset is added to the target, not the current position, so an exit started mid-move
        // is measured from where the portrait was heading.
        this.targetAnchoredPosition.x += exitOffset;

        isAnimating = true;
        isExiting = true;
    }

    /// <summary>
    /// Holds isWaiting for fadeSpeed seconds so Update keeps isAnimating true and keeps fading. For
    /// an entry it only delays the snap, since fade-in runs on its own.
    /// </summary>
    IEnumerator FadeInPlace(bool isExit)
    {
        isWaiting = true;
        isAnimating = true;
        if (isExit)
        {
            isExiting = true;
        }

        yield return new WaitForSeconds(this.fadeSpeed);

        isWaiting = false;
    }

    /// <summary>
    /// Hides by alpha only; the object stays active and keeps updating.
    /// </summary>
    void Deactivate()
    {
        Color col = characterImage.color;
        col.a = 0;
        characterImage.color = col;
    }

    /// <summary>
    /// Restores full alpha and ends the exit; the target x keeps its off-stage offset, so the
    /// position has to be set separately.
    /// </summary>
    public void ReEnter()
    {
        Color col = characterImage.color;
        col.a = 1;
        characterImage.color = col;

        isExiting = false;
    }

    /// <summary>
    /// Places the portrait 150 units off its current spot at alpha 0 and leaves the target
    /// unchanged, so Update slides it back while fading it in.
    /// </summary>
    public void AnimateIn(string startFrom="")
    {
        Color col = characterImage.color;
        col.a = 0;
        this.characterImage.color = col;

        // With no startFrom, the side follows the x scale: scale -1 starts the portrait at -150.
        float entranceOffset = 150;
        if (!(string.IsNullOrEmpty(startFrom)))
        {
            if (startFrom == "left") entranceOffset *= -1;
            else if (startFrom == "inplace")
            {
                StartCoroutine(FadeInPlace(false));
                return;
            }
        }
        else entranceOffset *= characterImage.transform.localScale.x;

        Vector2 startingPosition = characterTransform.anchoredPosition;
        startingPosition.x += entranceOffset;
        characterTransform.anchoredPosition = startingPosition;

        isAnimating = true;
    }

    /// <summary>
    /// Completed callback; on success it shows the sprite for the current expression. GetSprite
    /// returns null for an unknown name, which leaves the Image with no sprite.
    /// </summary>
    private void SpriteAtlasLoaded(AsyncOperationHandle<SpriteAtlas> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                characterExpressions = obj.Result;
                characterImage.sprite = characterExpressions.GetSprite("portrait_" + characterName + "_" + currentExpression);
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load addressable sprite atlas: "+assetKey);
                return;
            default:
                Debug.LogWarning("Tried to load addressable sprite atlas, but nothing happened?");
                break;
        }
    }

    public void SetExpression(string expressionIn)
    {
        // Before the atlas has loaded, only the expression is remembered; SpriteAtlasLoaded
        // applies it.
        if (characterExpressions == null)
        {
            currentExpression = expressionIn;
            return;
        }

        Sprite sprite = characterExpressions.GetSprite("portrait_" + characterName + "_" + expressionIn);
        // An unknown expression keeps both the previous sprite and currentExpression.
        if (sprite != null)
        {
            characterImage.sprite = sprite;
            currentExpression = expressionIn;
        }
        else Debug.LogError("Could not find portrait_" + characterName + "_" + expressionIn + " in " + characterExpressions.name);
    }

    /// <summary>
    /// Animated move: only the target x changes and Update does the rest.
    /// </summary>
    public void SetTargetPosition(float x)
    {
        targetAnchoredPosition.x = x;
        isAnimating = true;
    }

    /// <summary>
    /// Instant move: current and target x are both set, so Update has nothing to animate on x.
    /// </summary>
    public void SetPosition(float x)
    {
        Vector2 pos = characterTransform.anchoredPosition;
        pos.x = x;
        characterTransform.anchoredPosition = pos;

        targetAnchoredPosition.x = x;
        isAnimating = false;
    }

    public void BringToFront()
    {
        this.characterTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Give a cardinal direction (left/right)
    /// </summary>
    public void FaceDirection(string direction)
    {
        Vector3 newScale = characterImage.transform.localScale;

        // Case-insensitive; "right" maps to scale -1 and "left" to 1, and any other word leaves
        // the scale unchanged.
        if (direction.ToLower() == "right")
        {
            newScale.x = -1;
        }
        else if (direction.ToLower() == "left")
        {
            newScale.x = 1;
        }

        characterImage.transform.localScale = newScale;
    }

    public void SetSpeaking(bool flag)
    {
        // The speaker is raised to y 30 at full tint, while others drop to y 0 tinted 0.8 grey;
        // alpha is kept in both cases.
        if (flag)
        {
            characterImage.color = new Color(1, 1, 1, characterImage.color.a);
            targetAnchoredPosition.y = 30;
            isAnimating = true;
        }
        else
        {
            characterImage.color = new Color(0.8f, 0.8f, 0.8f, characterImage.color.a);
            targetAnchoredPosition.y = 0;
            isAnimating = true;
        }
    }

    private void OnDisable()
    {
        // The initial sprite is restored before the release, so the Image stops showing a sprite
        // from the released atlas.
        characterImage.sprite = emptySprite;

        if (asynchOperationHandle.IsValid())
            Addressables.Release(asynchOperationHandle);
    }

    /// <summary>
    /// Applies a State to a portrait that already exists. Unlike Initialize(State), it reuses the
    /// loaded atlas and also handles Exited.
    /// </summary>
    public void LoadState(State state)
    {
        // Face direction
        Vector3 characterScale = characterImage.transform.localScale;
        characterScale.x = state.FaceDirection;
        characterImage.transform.localScale = characterScale;

        // Position
        SetPosition(state.xPosition);

        // Talking/Speaking
        SetSpeaking(state.IsTalking);

        // Expression
        SetExpression(state.Expression);

        // An exited character is hidden at once and marked as exiting, so Update does not fade it
        // back in.
        if (state.Exited)
        {
            isExiting = true;
            Deactivate();
        }
    }

    public State GetState()
    {
        State state = new State();
        state.Name = characterName;
        state.Expression = this.currentExpression;
        state.FaceDirection = characterImage.transform.localScale.x;
        // Saves the target rather than the current position, so a portrait caught mid-move is
        // restored at its destination.
        state.xPosition = this.targetAnchoredPosition.x;
        // True only when the color equals opaque white, which SetSpeaking(true) gives once alpha
        // has reached 1.
        state.IsTalking = characterImage.color == Color.white;
        state.Exited = isExiting;
        return state;
    }

    /// <summary>
    /// Serializable snapshot of one portrait, written by GetState and read by Initialize(State) and
    /// LoadState.
    /// </summary>
    [System.Serializable]
    public class State
    {
        public string Name;
        public string Expression;
        public float FaceDirection;
        public float xPosition;
        public bool Exited;
        public bool IsTalking;
    }
}

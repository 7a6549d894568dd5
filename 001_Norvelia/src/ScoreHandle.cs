/*
 * Shows floating "+score" labels on the canvas over world positions and reuses them through a
 * pool. Increment adds score to an active label anchored near the hit, or else takes one from the
 * pool, creating one when the pool gives none. Every score change restarts the label's short
 * lifetime. Update keeps the label over its anchor on screen and grows the text with the score.
 * When the lifetime runs out, Release plays the exit animation, drops the label from Active and
 * pools it 0.2 seconds later. ScoreHandlePoolItem keeps the Active list and parks pooled labels,
 * inactive, under a persistent holder.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using TMPro;

public class ScoreHandle : MonoBehaviour
{
    public static int statehash = Animator.StringToHash("State");
    public static Pool<ScoreHandlePoolItem> Pool = new Pool<ScoreHandlePoolItem>();
    public string Formatter = "";
    public float ScoreThreshhold = 50;
    public float MinScoreScale = 2;
    public float MaxScoreScale = 3;
    float BaseScale = 1;
    private int _Score
   ;
    private Vector3 _anchor;
    
    private ScoreHandlePoolItem Link;
    private RectTransform rectTransform;
    private float _scoreHandleLifeTime;

    public TextMeshProUGUI Text;
    public Animator anim;
    public float MaxCD;

    public bool inQueue;

    Coroutine ANimWAit;

    public int Score
    {
        get { return _Score; }
        set
        {
            _Score = value;
            // Restarts the countdown in Update, so a label keeps living while hits keep coming.
            _scoreHandleLifeTime = MaxCD;
            Text.text = string.Format(Formatter, _Score.ToString());
        }
    }

    public Vector3 Anchor
    {
        get
        {
            return _anchor;
        }
        set
        {
            // Anchors are compared on the ground plane, so height never separates two hits.
            value.y = 0;
            _anchor = value;
        }
    }

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void OnLevelWasLoaded(int level)
    {
        // Labels survive scene loads, so a load cancels any pending release and returns the label
        // to the pool unless it is already pooled.
        ScoreHandlePoolItem.Active.Remove(this);
        if(ANimWAit != null)
        {
            Tools_Shared.CoroutinePump.StopCoroutine(ANimWAit);
        }
        if (!Link.IsPooled)
        {
            PoolObject();
        }
    }

    public void Update()
    {
        if (_scoreHandleLifeTime > 0)
        {
            _scoreHandleLifeTime -= Time.deltaTime;
            if (_scoreHandleLifeTime <= 0)
            {
                Release();
            }
        }

        if(!inQueue)
        {
            // Converts the world anchor to canvas units measured from the canvas centre, which
            // matches the centred anchors set in OnOffPool. Example: with a 1080-pixel-wide screen
            // and a 540-unit-wide canvas, screen x 810 scales to 405, and subtracting a half-width
            // of 270 gives 135.
            Vector2 PosInMetersInGame = Camera.main.WorldToScreenPoint(Anchor);

            Vector2 scale = new Vector2((float)CanvasInstance.instance.sizeDelta.x / (float)Screen.width,
                                                (float)CanvasInstance.instance.sizeDelta.y / (float)Screen.height);
            PosInMetersInGame.Scale(scale);
            PosInMetersInGame -= CanvasInstance.HalfDimentions;
            rectTransform.anchoredPosition = PosInMetersInGame;
        }

        // Example with the defaults: Score 25 gives 25/50 + 2 = 2.5. Right after a hit, the
        // lifetime of 0.5 adds min(0.5*4, 1) = 1, for 3.5, and the size shrinks back to 2.5 as the
        // lifetime reaches 0.
        BaseScale = Mathf.Clamp((Score / ScoreThreshhold) + MinScoreScale, MinScoreScale, MaxScoreScale);
        Text.rectTransform.localScale = Vector3.one * BaseScale + Vector3.one * Mathf.Clamp(_scoreHandleLifeTime * 4, 0, 1);
    }

    public static void Increment(int Score, Vector3 postition)
    {
        // No labels appear while the local player has no time in game.
        if (Player.Local != null && Player.Local.TimeInGame == 0)
            return;

        postition.y = 0;
        for (int i = 0; i < ScoreHandlePoolItem.Active.Count; i++)
        {
            // A squared distance under 500, about 22.4 units, merges the score into that label
            // instead of opening a new one.
            if ((ScoreHandlePoolItem.Active[i].Anchor - postition).sqrMagnitude < 500)
            {
                ScoreHandlePoolItem.Active[i].Score += Score;
                return;
            }
        }

        ScoreHandlePoolItem next = Pool.GetNext();

        if (next == null)
        {
            // Create pops the new item itself, which resets it and adds it to Active.
            next = Create();
        }

        next.handle.Score += Score;
        next.handle.Anchor = postition;
    }

    public static ScoreHandlePoolItem Create()
    {
        ScoreHandlePoolItem n = new ScoreHandlePoolItem();
        n.OwningPool = Pool;


        GameObject o = GameObject.Instantiate(Resources.Load<GameObject>("UI/Widgets/ScoreHandle"));
        n.handle = o.GetComponent<ScoreHandle>();
        n.handle.Link = n;

        // Kept across scene loads; OnLevelWasLoaded does the cleanup after a load.
        GameObject.DontDestroyOnLoad(o);

        n.OnPopFromPool();
        return n;
    }

    public void OnOffPool()
    {
        Score = 0;
        transform.SetParent(CanvasInstance.instance, false);
        transform.SetAsFirstSibling();
        transform.localPosition = new Vector3(0, 0, 0);
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        gameObject.SetActive(true);
        anim.enabled = true;
        anim.SetInteger(statehash, (int)0);
        MinScoreScale = 2;
        MaxScoreScale = 3;
        ScoreThreshhold = 50;
        inQueue = false;
        Formatter = "+{0}";
        MaxCD = 0.5f;
        _scoreHandleLifeTime = 0;
        if (rectTransform)
        {
            rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
        }
        if (Text)
        {
            Text.alignment = TextAlignmentOptions.Center;
            Text.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        }
    }

    public void Release()
    {
        anim.SetInteger(statehash, (int)1);
        ScoreHandlePoolItem.Active.Remove(this);
        ANimWAit = Tools_Shared.CoroutinePump.StartCoroutine(AddToQueue());
    }

    public IEnumerator AddToQueue()
    {
        yield return new WaitForSeconds(0.2f);
        ANimWAit = null;

        PoolObject();
    }

    public void PoolObject()
    {
        Link.PoolObject();
    }
}

public class ScoreHandlePoolItem : PoolItem
{
    public static List<ScoreHandle> Active;
    public static Transform Pooler;
    public ScoreHandle handle;

    /// <summary>
    /// The holder is created only while playing, so Pooler stays null outside play mode.
    /// </summary>
    static ScoreHandlePoolItem()
    {
        Active = new List<ScoreHandle>();
        if (Application.isPlaying)
        {
            GameObject g = new GameObject("Score Handle Pool");
            g.hideFlags = HideFlags.DontSave;
            GameObject.DontDestroyOnLoad(g);
            Pooler = g.transform;
        }
    }

    public override void OnPopFromPool()
    {
        handle.OnOffPool();
        Active.Add(handle);
    }

    public override void OnPushToPool()
    {
        handle.gameObject.SetActive(false);
        handle.transform.SetParent(Pooler, false);
        Active.Remove(handle);
    }
}

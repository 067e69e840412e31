/*
 * Tracks a bolt count from 0 to 3, stores it in PlayerPrefs, and shows it on a three-slot meter.
 * Setting numOfBolts clamps and saves the value, then calls ReportProgress. ReportProgress colours
 * the slots and tweens the bar. When the tween completes, it plays a sound or, at three bolts,
 * calls ActivateBolt. ActivateBolt saves the current car and starts BoltingRoutine. That routine
 * sets the count back to zero, which hides the meter, and later restores the saved car through the
 * CurrentCarManager singleton.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BoltManager : MonoBehaviour
{
    private static BoltManager instance;
    private bool destroyed = false;

    [Header("Settings")]
    [Space(10)]
    [SerializeField] private Color activeBoltBgColor;
    [SerializeField] private Color inactiveBoltBgColor;

    [Header("References")]
    [Space(10)]
    [SerializeField] public GameObject trainCartRagdoll;
    [SerializeField] public GameObject trainLocomotiveRagdoll;
    [SerializeField] private CanvasGroup mainCanvasGroup;
    [SerializeField] private GameObject boltIndicatorParent;
    [SerializeField] private Image mainBoltProgressBar;
    [SerializeField] private Image boltSlot1Bg;
    [SerializeField] private Image boltSlot2Bg;
    [SerializeField] private Image boltSlot3Bg;
    [SerializeField] private Image boltSlot1Inner;
    [SerializeField] private Image boltSlot2Inner;
    [SerializeField] private Image boltSlot3Inner;
    [SerializeField] private AudioClip newBoltSound;
    [SerializeField] private AudioClip boltFinishSound;

    [SerializeField] private Image boltTimerProgress;
    [SerializeField] private Image boltFlashOverlay;

    private IEnumerator boltRoutine;
    private int carBeforeBolt;

    /// <summary>
    /// Looks up the scene object with FindObjectOfType only while the cached reference is null,
    /// then caches it. With no such object in the scene it returns null.
    /// </summary>
    public static BoltManager Instance
    {
        get
        {
            if (instance == null)
            {
                var inst = FindObjectOfType<BoltManager>();
                if (inst != null && !inst.destroyed)
                    instance = inst;
            }

            return instance;
        }
        private set
        {
            instance = value;
        }
    }

    private int _numOfBolts;
    public int numOfBolts
    {
        get { return _numOfBolts; }
        set
        {
            // Zero always passes this check. Awake needs that, because the backing field starts at
            // 0 and a saved count of 0 would otherwise never reach ReportProgress to hide the
            // indicator. Any other value that differs from the current count is applied, even
            // above the range. For example, setting 4 while at 3 clamps back to 3 and reports 3
            // again, which starts a new bolt run.
            if (value != _numOfBolts || value == 0)
            {
                _numOfBolts = value;

                if (_numOfBolts < 0)
                {
                    _numOfBolts = 0;
                }

                if (_numOfBolts > 3)
                {
                    _numOfBolts = 3;
                }

                if (_numOfBolts == 0)
                {
                    ReportProgress(0, true);
                }
                else
                {
                    ReportProgress(_numOfBolts);
                }

                PlayerPrefs.SetInt("Bolt", _numOfBolts);
            }
        }
    }

    /// <summary>
    /// Swaps to car 8 for about 6.7 s, then restores the car held before the bolt run began. The
    /// bolts are reset at the start so the meter empties while the timer runs.
    /// </summary>
    private IEnumerator BoltingRoutine()
    {
        GetComponent<AudioSource>().clip = boltFinishSound;
        GetComponent<AudioSource>().Play();

        // Flash for the duration
        GameManager.Instance.FlashFadeIn(Color.yellow, 2f, 1f);
        boltFlashOverlay.gameObject.SetActive(true);

        // Through the carIndex setter, this swaps the queued cars to the new prefab. If the list
        // has fewer than nine cars, the index clamps to the last one.
        CurrentCarManager.Instance.carIndex = 8;

        float flashAnimTime = 6.5f;
        // Reset bolts
        numOfBolts = 0;

        boltTimerProgress.gameObject.transform.parent.gameObject.SetActive(true);
        while (flashAnimTime > 0)
        {
            flashAnimTime -= Time.deltaTime;
            // Falls from 1 to 0 over the 6.5 s loop, so the timer bar drains as the run goes on.
            float progress = flashAnimTime / 6.5f;
            
            boltTimerProgress.fillAmount = progress;
            yield return null;
        }

        yield return new WaitForSeconds(0.2f);

        boltTimerProgress.gameObject.transform.parent.gameObject.SetActive(false);
        boltFlashOverlay.gameObject.SetActive(false);
        GameManager.Instance.FlashFadeIn(Color.yellow, 2f, 1f);

        // Setting the index again rebuilds the car queue with the car held before the run.
        CurrentCarManager.Instance.carIndex = carBeforeBolt;
        // Clearing this makes the next ActivateBolt save a fresh carBeforeBolt, instead of keeping
        // the one from a run that was stopped.
        boltRoutine = null;
    }

    private void Awake()
    {
        // Runs before Start, so the loaded count already colours the slots before Start hides the
        // timer and overlay.
        numOfBolts = PlayerPrefs.GetInt("Bolt", 0);
    }

    private void Start()
    {
        boltTimerProgress.gameObject.transform.parent.gameObject.SetActive(false);
        boltFlashOverlay.gameObject.SetActive(false);
    }

    private void ActivateBolt()
    {
        // A running routine is stopped first, and the car saved before it is the one restored.
        if(boltRoutine!=null)
        {
            StopCoroutine(boltRoutine);
        }
        else
        {
            carBeforeBolt = CurrentCarManager.Instance.carIndex;
        }
        boltRoutine = BoltingRoutine();
        StartCoroutine(boltRoutine);
    }

    public void ReportProgress(int boltNum, bool firstShow = false)
    {
        // Gives 0 for zero or one bolt, 0.5 for two and 1 for three; any other count leaves it at
        // 0.
        float percent = 0;
        if (boltNum == 2) percent = 0.5f;
        if (boltNum == 3) percent = 1f;
        boltSlot1Inner.gameObject.SetActive(false);
        boltSlot2Inner.gameObject.SetActive(false);
        boltSlot3Inner.gameObject.SetActive(false);

        boltSlot1Bg.color = boltNum >= 1 ? activeBoltBgColor : inactiveBoltBgColor;
        boltSlot2Bg.color = boltNum >= 2 ? activeBoltBgColor : inactiveBoltBgColor;
        boltSlot3Bg.color = boltNum >= 3 ? activeBoltBgColor : inactiveBoltBgColor;

        Transform transformToShakeScale = null;

        if (boltNum == 1)
        {
            transformToShakeScale = boltSlot1Bg.gameObject.transform;
        }

        if (boltNum == 2)
        {
            transformToShakeScale = boltSlot2Bg.gameObject.transform;
        }
        if (boltNum == 3)
        {
            transformToShakeScale = boltSlot3Bg.gameObject.transform;
        }

        // Two or more bolts fill over 0.5 s, while lower counts snap in 0.01 s. The sound, shake
        // and bolt run all wait until this tween finishes, so ActivateBolt fires only after the
        // bar is full.
        mainBoltProgressBar.DOFillAmount(percent, boltNum > 1 ? 0.5f : 0.01f).SetEase(Ease.InOutSine).onComplete = () =>
        {
            if (transformToShakeScale != null)
            {
                // Killing earlier tweens and resetting the scale stops repeated shakes from
                // leaving the slot at a skewed size.
                transformToShakeScale.DOKill();
                transformToShakeScale.localScale = Vector3.one;
                transformToShakeScale.DOShakeScale(0.2f, 1f).SetEase(Ease.OutBack);
            }

            if (boltNum < 3 && boltNum > 0)
            {
                GetComponent<AudioSource>().clip = newBoltSound;
                GetComponent<AudioSource>().Play();
            }
            if (boltNum >= 3)
            {
                ActivateBolt();
            }
        };

        if (firstShow || (boltNum == 0))
        {
            boltIndicatorParent.SetActive(false);
        }
        else
        {
            boltIndicatorParent.SetActive(true);
        }
    }

    private void Update()
    {

    }
}

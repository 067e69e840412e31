using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the level in play and how many of its parkings are done.
/// </summary>
public class LevelInfoManager : MonoBehaviour
{
    private static LevelInfoManager instance;
    private bool destroyed = false;

    [Header("References")]
    [Space(10)]
    [SerializeField] private Text levelText;
    [SerializeField] private Image levelProgressBar;

    public static LevelInfoManager Instance
    {
        get
        {
            if (instance == null)
            {
                var inst = FindObjectOfType<LevelInfoManager>();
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

    public void ShowLevelInfoForLevel(string level, int parking, int lvl, bool animate)
    {
        levelText.text = level;

        DOTween.Kill(levelProgressBar);
        levelProgressBar.fillAmount = 0;
    }

    /// <summary>
    /// progress runs from 0 to 1 over the level's parkings.
    /// </summary>
    public void ReportProgress(float progress, int level)
    {
        DOTween.Kill(levelProgressBar);
        levelProgressBar.DOFillAmount(progress, 0.3f).SetEase(Ease.InOutSine);
    }
}

/*
 * Spawns UI feedback for points in the world. Each method turns a world position into screen space
 * with the main camera, then into local coordinates of the main canvas with the UI camera. A coin
 * flies to the coin counter and, on arrival, adds its value to CurrentCarManager.points and shakes
 * the counter. The arrow moves to a point and fades out. A text message rises, pulses and fades,
 * then destroys itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EffectsManager : MonoBehaviour
{
    private static EffectsManager instance;
    private bool destroyed = false;

    [Header("References")]
    [Space(10)]
    [SerializeField] private GameObject textMessagePrefab;
    [SerializeField] private Camera uiCamera;
    [SerializeField] private RectTransform mainCanvas;

    [SerializeField] public GameObject arrowImage;

    [SerializeField] private RectTransform coinFinalPos;
    [SerializeField] private GameObject coinPrefab;

    public static EffectsManager Instance
    {
        get
        {
            if (instance == null)
            {
                var inst = FindObjectOfType<EffectsManager>();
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

    public void ShakeCoin()
    {
        // Resetting the scale and killing the running shake keeps repeated coins from stacking
        // shake offsets on the counter.
        coinFinalPos.transform.localScale = Vector3.one;
        coinFinalPos.transform.DOKill();
        coinFinalPos.transform.DOShakeScale(0.3f, 0.5f);
    }

    public void CreateCoin(Vector3 worldPos, int value)
    {
        // Convert world to ui space
        Vector2 finalPos = Vector3.zero;
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(mainCanvas, screenPos, uiCamera, out finalPos);

        var coin = Instantiate(coinPrefab.gameObject, Vector3.zero, Quaternion.identity, mainCanvas.transform);
        coin.GetComponentInChildren<Text>().text = "+ " + value;
        coin.GetComponent<RectTransform>().localPosition = finalPos;
        // The value is credited only when the flight completes, 1.2 s after the call, not at spawn
        // time.
        coin.transform.DOMove(coinFinalPos.transform.position, 1.2f).SetEase(Ease.InSine).onComplete = () => {
            Destroy(coin.gameObject, 0.01f);
            CurrentCarManager.Instance.points += value;

            ShakeCoin();
        };
    }

    public void PointArrowAtPoint(Vector3 worldPos, Vector2 offset)
    {
        // Convert world to ui space
        Vector2 finalPos = Vector3.zero;

        // Killing the earlier fade and restoring full alpha makes each call restart the 2.7 s fade
        // from fully visible.
        arrowImage.GetComponent<CanvasGroup>().DOKill();
        arrowImage.GetComponent<CanvasGroup>().alpha = 1;

        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(mainCanvas, screenPos, uiCamera, out finalPos);

        // The offset is in the canvas's local units, added after the conversion.
        arrowImage.GetComponent<RectTransform>().localPosition = finalPos + offset;

        arrowImage.GetComponent<CanvasGroup>().DOFade(0, 2.7f).SetEase(Ease.InOutCubic);
    }

    public void DisplayTextEffect(string text, Vector3 worldPos, Color color)
    {
        // Convert world to ui space
        Vector2 finalPos = Vector3.zero;
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(mainCanvas, screenPos, uiCamera, out finalPos);

        var textMessage = Instantiate(textMessagePrefab.gameObject, Vector3.zero, Quaternion.identity, mainCanvas.transform);
        textMessage.GetComponent<RectTransform>().localPosition = finalPos;
        textMessage.GetComponentInChildren<Text>().text = text;

        // The text rises 220 canvas units over 2 s while fading out in 1.6 s, so it is invisible
        // for the last part of the move. The object is destroyed 0.1 s after the move ends.
        textMessage.transform.DOLocalMoveY(finalPos.y + 220, 2f).SetEase(Ease.OutQuart).onComplete = () => {
            Destroy(textMessage.gameObject, 0.1f);
        };

        textMessage.transform.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 0.4f, 10, 1f);

        textMessage.GetComponent<CanvasGroup>().DOFade(0, 1.6f).SetEase(Ease.InOutCubic);
    }
}

/*
 * Shows a floating rating text, perfect, good or bad, each time the fishing screen reports a
 * collect. Each rating uses a random localization key from its own array, then fades in, fades out
 * and drifts to a random offset over duration seconds. The move and alpha tweens are shared
 * fields, so a new rating, disabling or destroying the object first kills the running ones.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI.FishingMinigame
{
    public class FishingFeedbackInfo : MonoBehaviour
    {
        #region Properties


        [SerializeField] private TextMeshProUGUI textPerfect = null;
        [SerializeField] private Localize perfectLocalize = null;
        [SerializeField] private TextMeshProUGUI textGood = null;
        [SerializeField] private Localize goodLocalize = null;
        [SerializeField] private TextMeshProUGUI textBad = null;
        [SerializeField] private Localize badLocalize = null;

        /// <summary>
        /// x bounds the drift to both sides, while y bounds it upward only.
        /// </summary>
        [SerializeField] private Vector2 maxPosition = Vector2.zero;
        [SerializeField] private float duration;

        [Header("Text Keys")]
        [SerializeField] private string[] perfectKeys = null;
        [SerializeField] private string[] goodKeys = null;
        [SerializeField] private string[] badKeys = null;

        private Tween _moveTween;
        private Tween _alphaTween;

        #endregion

        private void OnDisable()
        {
            DisableAnimation();
        }

        private void OnDestroy()
        {
            DisableAnimation();
        }

        public void Initialize(FishingScreen screen)
        {
            // Collect events map to ratings: base collect to good, perfect to perfect, bad to bad.
            screen.OnBaseCollect += ShowGood;
            screen.OnPerfectCollect += ShowPerfect;
            screen.OnBadCollect += ShowBad;
        }

        public void Hide()
        {
            // Only the texts are turned off; running tweens are left as they are.
            textPerfect.enabled = false;
            textGood.enabled = false;
            textBad.enabled = false;
        }

        private void ShowGood()
        {
            DisableAnimation();
            textGood.enabled = true;
            goodLocalize.SetTerm(goodKeys[Random.Range(0, goodKeys.Length)]);
            Animate(textGood);
        }

        private void ShowBad()
        {
            DisableAnimation();
            textBad.enabled = true;
            badLocalize.SetTerm(badKeys[Random.Range(0, badKeys.Length)]);
            Animate(textBad);
        }

        private void ShowPerfect()
        {
            DisableAnimation();
            textPerfect.enabled = true;
            perfectLocalize.SetTerm(perfectKeys[Random.Range(0, perfectKeys.Length)]);
            Animate(textPerfect);
        }

        private void DisableAnimation()
        {
            // Killing fires each tween's OnKill, which snaps the text to that tween's end color or
            // position.
            _moveTween.Kill();
            _alphaTween.Kill();
        }

        private void Animate(TextMeshProUGUI text)
        {
            // Every rating starts from the center at zero alpha.
            text.transform.localPosition = Vector3.zero;

            var color = text.color;
            color.a = 0;
            text.color = color;
            color.a = 1;
            // For example, a maxPosition of (100, 50) gives an x between -100 and 100 and a y
            // between 0 and 50.
            Vector2 randomPosition = new Vector2(Random.Range(-maxPosition.x, maxPosition.x), Random.Range(0, maxPosition.y));
            // Fading in takes half of duration, and on completion FadeOut takes the other half, so
            // both fades match the single move tween.
            _alphaTween = text.DOColor(color, duration * .5f).SetEase(Ease.InOutSine).OnComplete(()=>FadeOut(text, color)).OnKill( () =>
            {
                _alphaTween = null;
                if(text != null)
                    text.color = color;
            });
            _moveTween = text.transform.DOLocalMove(randomPosition, duration).SetEase(Ease.InOutSine).OnKill(() =>
                {
                    _moveTween = null;
                    if(text != null && text.transform != null)
                        text.transform.localPosition = randomPosition;
                });;
            // Links the move tween to this GameObject so it ends when the object is destroyed.
            _moveTween.SetLink(gameObject);
        }

        private void FadeOut(TextMeshProUGUI text, Color color)
        {
            // The target is a copy of the faded-in color with alpha 0.
            color.a = 0;
            _alphaTween = text.DOColor(color, duration * .5f).SetEase(Ease.InOutSine).OnKill(()=>
            {
                _alphaTween = null;
                if(text != null)
                    text.color = color;
            });
        }
    }
}

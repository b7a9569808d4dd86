/*
 * Animates one ship per main-menu button: it sails to the button's coast target, then an explorer
 * moves to the button and plants a flag labelled with the button's title. Configure must run
 * first; when the button has an active NextButton it clones this ship as a hidden child with no
 * ship image. Chained buttons therefore form a linked list of ships that Animate or
 * ShowFlagImmediate walks recursively. Setting FlagPlanted on the button is how the button learns
 * that the explorer has arrived.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class MainMenuShip : MonoBehaviour
    {
        public RectTransform CoastTarget;
        public RectTransform ButtonTarget;
        public RectTransform ExplorerParent;
        public Image ShipImage;
        public Image ExplorerImage;
        public Image FlagImage;
        public TextMeshProUGUI FlagLabel;
        public Sprite ExplorerWithFlagSprite;

        /// <summary>
        /// Clone for the chained button; null when there is no next button or it is inactive.
        /// </summary>
        private MainMenuShip _nextShip;
        private MainMenuButton _button;

        public void Configure(MainMenuButton button)
        {
            _button = button;
            ExplorerImage.gameObject.SetActive(false);
            FlagImage.gameObject.SetActive(false);

            if (button.NextButton != null && button.NextButton.isActiveAndEnabled)
            {
                _nextShip = Object.Instantiate(this, ExplorerParent);
                _nextShip.transform.SetAsFirstSibling(); // So that it will be behind us
                // Configure runs on the clone before its ship image is hidden, so a longer chain
                // clones itself again in turn.
                _nextShip.Configure(button.NextButton);
                _nextShip.ShipImage.gameObject.SetActive(false); // The next ship won't have its own ship image
                _nextShip.gameObject.SetActive(false);
            }

            CoastTarget = button.CoastTarget;
            ButtonTarget = button.ButtonTarget;
            FlagLabel.text = button.Title;
        }

        private void WiggleShip()
        {
            // Infinite yoyo loops with slightly randomised periods (1.9 to 2.1 s) keep several
            // ships bobbing out of step; blendable tweens add to other position or rotation tweens
            // instead of replacing them.
            ShipImage.transform.DOBlendableLocalMoveBy(new Vector3(0, 2f), Random.Range(1.9f, 2.1f)).SetLoops(-1, LoopType.Yoyo);
            ShipImage.transform.DOBlendableLocalRotateBy(new Vector3(0, 0, 3f), Random.Range(1.9f, 2.1f)).SetLoops(-1, LoopType.Yoyo);
        }

        private void WiggleFlag()
        {
            FlagImage.transform.DOScaleX(1.02f, Random.Range(1.9f, 2.1f)).SetLoops(-1, LoopType.Yoyo);
        }

        public void ShowFlagImmediate()
        {
            if (CoastTarget != null)
            {
                transform.SetParent(CoastTarget);
                transform.localPosition = Vector3.zero;
                WiggleShip();
            }

            // Places the explorer straight onto the button with the flag sprite, skipping the
            // movement that Animate performs.
            ExplorerImage.transform.position = ButtonTarget.position;
            ExplorerImage.gameObject.SetActive(true);
            ExplorerImage.sprite = ExplorerWithFlagSprite;
            FlagImage.gameObject.SetActive(true);

            _button.FlagPlanted = true;

            WiggleFlag();
            
            if (_nextShip != null)
            {
                _nextShip.gameObject.SetActive(true);
                // Positions the chained clone on its own button target, then recurses so every
                // ship in the chain is shown finished.
                _nextShip.transform.position = _nextShip.ButtonTarget.position;
                _nextShip.ShowFlagImmediate();
            }
        }

        public IEnumerator Animate()
        {
            var easing = Ease.InCubic;
            var dur = Random.Range(3.5f, 4.5f);

            if (CoastTarget != null)
            {
                transform.SetParent(CoastTarget);

                transform.DOLocalMove(Vector3.zero, dur).SetEase(Ease.OutCubic);
                yield return new WaitForSeconds(dur);
                WiggleShip();
            }

            dur = 1;
            
            ExplorerImage.gameObject.SetActive(true);
            ExplorerImage.transform.localScale = Vector3.one * 0.01f;
            // The explorer grows from 1% to full size over 1 s while its parent moves 30% of the
            // way toward the button with an InCubic ease; the second leg covers the rest with
            // OutCubic over 2 s.
            ExplorerParent.transform.DOMove(Vector3.Lerp(ExplorerImage.transform.position, ButtonTarget.position, 0.3f), dur).SetEase(easing);
            ExplorerImage.transform.DOScale(1f, dur);
            yield return new WaitForSeconds(dur);

            easing = Ease.OutCubic;
            dur = 2f;
            ExplorerParent.transform.DOMove(ButtonTarget.position, dur).SetEase(easing);
            EffectsHelper.PlayEffect("Intro-Explorer", true);
            yield return new WaitForSeconds(dur);

            // FlagPlanted is set on arrival, before the flag grows, so clicks from here on are no
            // longer recorded as early.
            _button.FlagPlanted = true;

            dur = 0.5f;

            ExplorerImage.sprite = ExplorerWithFlagSprite;
            FlagImage.gameObject.SetActive(true);
            // The flag starts squashed to 1% of its width and stretches horizontally to full size
            // over 0.5 s.
            FlagImage.transform.localScale = new Vector3(0.01f, 1f, 1f);
            FlagImage.transform.DOScale(1, dur);
            EffectsHelper.PlayEffect("Intro-Flag", true);
            yield return new WaitForSeconds(dur);

            WiggleFlag();

            if (_nextShip != null)
            {
                yield return new WaitForSeconds(Random.Range(0.9f, 1.1f));
                _nextShip.gameObject.SetActive(true);
                // Yielding on the child coroutine keeps this Animate running until the whole chain
                // has landed.
                yield return StartCoroutine(_nextShip.Animate());
            }
        }
    }
}

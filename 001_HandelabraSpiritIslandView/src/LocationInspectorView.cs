/*
 * Shows a location's cards in a panel that blocks other input while it is open. Configure copies
 * display settings from the clicked LocationView into the panel's own LocationView, fills in the
 * labels and re-triggers pending activations. Close deactivates the panel, which runs OnDisable
 * and destroys the copied cards. While the panel is active, intents and game actions are blocked
 * unless they come from a SelectCardActivation, so cards can still be chosen inside it.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
  public class LocationInspectorView : BlockingPanel
  {
    public LocationView LocationView;
    public RectTransform Window;
    public TMPro.TextMeshProUGUI TitleLabel;
    public TMPro.TextMeshProUGUI SubtitleLabel;
    public GridLayoutGroup Grid;
    public float OffsetAmount;

    public GameViewController GameViewController;

    public void Configure(LocationView view)
    {
      LocationView.OrderAlphabetically = view.OrderAlphabetically;
      // Takes the source view's InspectorReverseOrder instead of its ReverseOrder, so the
      // inspector can order cards differently from the board.
      LocationView.ReverseOrder = view.InspectorReverseOrder;
      LocationView.ShowOwner = view.ShowOwner;

      string subtitle = "";

      switch (view.Location.LocationType)
      {
        case LocationType.MajorPowerDeck:
        case LocationType.MinorPowerDeck:
          subtitle = "Actual order of power cards not as shown.";
          break;
        case LocationType.OutOfGame:
          subtitle = "Forgotten unique power cards are permanently removed from the game.";
          break;
      }

      // Set even when empty, so a subtitle left from a previously inspected deck is cleared.
      SubtitleLabel.text = subtitle;
      LocationView.Configure(view.Location, null, null);

      if (TitleLabel != null)
      {
        TitleLabel.text = view.Location.Title;
      }

      if (GameViewController != null)
      {
        foreach (ActivationView activationView in GameViewController.ActivationViewFactory.GetComponents<ActivationView>())
        {
          activationView.ReactivateUnhandledActivations();
        }

        if (view.Location.IsDiscard)
        {
          TutorialManager.MarkInterfaceUsed("OpenDiscard");
        }
      }
    }

    void OnDisable()
    {
      // Reads the location that Configure assigned, so Configure must have run before the panel is
      // disabled.
      if (GameViewController != null && LocationView.Location.IsDiscard)
      {
        TutorialManager.MarkInterfaceUsed("CloseDiscard");
      }

      LocationView.CardParent.transform.DestroyAllChildren();
    }

    public void Close()
    {
      gameObject.SetActive(false);
    }

    public override bool ShouldBlockIntent(Intent intent)
    {
      bool shouldBlock = gameObject.activeInHierarchy;
      if (shouldBlock && intent.Activation is SelectCardActivation)
        shouldBlock = false;

      return shouldBlock;
    }

    public override bool ShouldBlockGameAction(GameAction action)
    {
      bool shouldBlock = gameObject.activeInHierarchy;
      if (shouldBlock && action.SourceActivation is SelectCardActivation)
        shouldBlock = false;

      return shouldBlock;
    }
  }
}

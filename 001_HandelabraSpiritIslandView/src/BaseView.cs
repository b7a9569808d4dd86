/*
 * Base MonoBehaviour for UI views that adds Unity components only when a feature first needs them.
 * It adds a Canvas, and optionally a GraphicRaycaster, to draw in front; a LayoutElement to leave
 * layout; and a CanvasGroup to fade. Fade falls back to material colors when the object has no
 * RectTransform. The dragging view is one static slot shared by every instance, so IsBeingDragged
 * compares against that single value. BeforeFlip and AfterFlip form a pair that hides and then
 * restores the HideBeforeFlipping objects.
 */
using Coffee.UIExtensions;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Handelabra.SpiritIsland.View
{
	public class BaseView : MonoBehaviour
	{
		public Canvas OverrideCanvas;
		public GraphicRaycaster GraphicRaycaster;
		public CanvasGroup CanvasGroup;
		public LayoutElement LayoutElement;
		public HighlightGraphic[] HighlightGraphics;
		public Image DimmerImage;
		public GameObject[] HideBeforeFlipping;
		public UIEffectBase[] TutorialEffects;


		/// <summary>
		/// Left out of Unity serialization, so it is not saved with the object and starts at zero.
		/// </summary>
		[NonSerialized]
		public float TargetZValue;

		private RectTransform _rt;
		/// <summary>
		/// One slot for all views; nothing in this class assigns it, so IsBeingDragged stays false
		/// until other code sets it.
		/// </summary>
		protected static BaseView _draggingView;


		public static BaseView DraggingView
		{
			get
			{
				return _draggingView;
			}
		}

		public RectTransform RectTransform
		{
			get
			{
				// Cached after the first lookup; it stays null on objects without a RectTransform,
				// and SetInFront, IgnoreLayout and Fade test that to pick their path.
				if(_rt == null && gameObject != null)
				{
					_rt = GetComponent<RectTransform>();
				}
				return _rt;
			}
		}


		protected virtual void Update()
		{

		}

		/// <summary>
		/// sorting and sortingLayerName apply only when inFront is true; false destroys the canvas
		/// and raycaster even if they were assigned in the inspector, so a later true call
		/// re-creates them.
		/// </summary>
		public void SetInFront(bool inFront, int sorting = 1, bool useGraphicRaycaster = false, string sortingLayerName = null)
		{
			if(inFront && !gameObject.activeSelf)
			{
				// Only warns; the canvas is still configured below.
				Debug.LogWarning("SetInFront(true) will not work on an inactive game object!", this);
			}

			if(RectTransform != null)
			{
				if(inFront)
				{
					if(OverrideCanvas == null)
					{
						OverrideCanvas = GetComponent<Canvas>();
						if(OverrideCanvas == null)
						{
							OverrideCanvas = gameObject.AddComponent<Canvas>();
						}
					}
					
					OverrideCanvas.overrideSorting = true;
					OverrideCanvas.sortingOrder = sorting;
					OverrideCanvas.sortingLayerName = sortingLayerName;

					// A nested canvas with overridden sorting needs its own raycaster for clicks
					// to reach its children; an existing one is reused.
					if(useGraphicRaycaster && GraphicRaycaster == null)
					{
						GraphicRaycaster = gameObject.AddComponent<GraphicRaycaster>();
					}
				}
				else
				{
					if(GraphicRaycaster != null)
					{
						UnityEngine.Object.Destroy(GraphicRaycaster);
						GraphicRaycaster = null;
					}

					if(OverrideCanvas != null)
					{
						UnityEngine.Object.Destroy(OverrideCanvas);
						OverrideCanvas = null;
					}
				}
			}
		}

		/// <summary>
		/// With ignore false and no LayoutElement, nothing is added; an existing one just has
		/// ignoreLayout cleared.
		/// </summary>
		public void IgnoreLayout(bool ignore)
		{
			if (RectTransform != null)
			{
				if (ignore && LayoutElement == null)
				{
					LayoutElement = gameObject.AddComponent<LayoutElement>();
				}
				if (LayoutElement != null)
				{
					LayoutElement.ignoreLayout = ignore;
				}
			}
		}

		public void Fade(float alpha, float duration, float delay = 0)
		{
			if (RectTransform != null)
			{
				if(CanvasGroup == null)
				{
					CanvasGroup = gameObject.AddComponent<CanvasGroup>();
				}

				// A zero or negative duration sets alpha at once with no tween.
				if(duration > 0)
				{
					var tween = CanvasGroup.DOFade(alpha, duration);

					if(delay > 0)
					{
						tween.SetDelay(delay);
					}
				}
				else
				{
					CanvasGroup.alpha = alpha;
				}
			}
			else
			{
				// If we don't have a RectTransform we probably will not be able
				// to change the alpha of any images or any other standard UI components.
				// To try to handle as many cases as possible, loop over all renderers and
				// change the alpha of their materials manually where possible.
				var renderers = GetComponentsInChildren<Renderer>();
				// Each renderer tries _Color first, then _FaceColor; a material with neither is
				// logged and left unchanged.
				foreach(var renderer in renderers)
				{
					string name = "_Color";
					if (!renderer.material.HasProperty(name))
					{
						name = "_FaceColor";
					}

					if (renderer.material.HasProperty(name))
					{
						if (duration > 0)
						{
							var tween = renderer.material.DOFade(alpha,
								name, duration);
							if(delay > 0)
							{
								tween.SetDelay(delay);
							}
						}
						else
						{
							// The instant path keeps the RGB values and replaces only alpha.
							Color color = renderer.material.GetColor(name);
							color.a = alpha;
							renderer.material.SetColor(name, color);
						}
					}
					else
					{
						Debug.LogWarning("Cannot fade material: " + renderer.material.name, renderer);
					}
				}
			}
		}

		/// <summary>
		/// With no index, every graphic gets the new state; with an index, only that graphic does,
		/// and turning on with exclusive also turns the others off. Example: three graphics, index
		/// 1, highlighted true, exclusive true gives off, on, off; highlighted false with index 1
		/// leaves 0 and 2 as they were.
		/// </summary>
		public virtual void SetHighlighted(bool highlighted, int? index = null, bool exclusive = true)
		{
			for (int i = 0; i < HighlightGraphics.Length; ++i)
			{
				HighlightGraphic graphic = HighlightGraphics[i];

				if (graphic == null)
				{
					continue;
				}

				// Set the highlight status if it is in our index (or if we have no
				// index specified).
				if (index == null || index == i)
				{
					graphic.SetHighlighted(highlighted);
					continue;
				}

				if (highlighted && index != null && index != i && exclusive)
				{
					graphic.SetHighlighted(false);
				}
			}
		}

		public void BeforeFlip()
		{
			if(HideBeforeFlipping != null)
			{
				// Each entry must be non-null, as there is no per-item check here.
				foreach(GameObject obj in HideBeforeFlipping)
				{
					obj.SetActive(false);
				}
			}
		}

		public void AfterFlip()
		{
			if(HideBeforeFlipping != null)
			{
				foreach(GameObject obj in HideBeforeFlipping)
				{
					obj.SetActive(true);
				}
			}
		}

		public void ShowTutorialEffects(bool show)
		{
			if(TutorialEffects != null)
			{
				foreach(var effect in TutorialEffects)
				{
					if(effect != null)
					{
						effect.enabled = show;
					}
				}
			}
		}

		public virtual bool IsBeingDragged()
		{
			bool isBeingDragged = false;
			if(_draggingView != null)
			{
				// Compares GameObjects, so any component on the same object as the dragged view
				// also counts as dragged.
				isBeingDragged = (_draggingView.gameObject == this.gameObject);
			}
			return isBeingDragged;
		}

		/// <summary>
		/// Moves rt to the world point under the pointer on rt's plane; if an argument is null or
		/// the point misses the plane, rt is not moved and Vector3.zero is returned.
		/// </summary>
		protected Vector3 SetDraggedPosition(PointerEventData eventData, RectTransform rt)
		{
			Vector3 returnValue = Vector3.zero;

			if (eventData != null && rt != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out returnValue))
			{
				rt.position = returnValue;
			}
			return returnValue;
		}

		/// <summary>
		/// Pairs an activation with its view and one completion callback; each constructor sets the
		/// other callback to null.
		/// </summary>
		protected struct ActivationHandler<T, U, V, X>
			where T : Activation
			where U : ActivationView
			where V : BaseController
			where X : BaseController
		{
			public readonly T Activation;
			public readonly U ActivationView;
			public readonly Action<V> CompletionHandler1;
			public readonly Action<V, X> CompletionHandler2;

			public ActivationHandler(T activation, U view, Action<V> completion1)
			{
				Activation = activation;
				ActivationView = view;
				CompletionHandler1 = completion1;
				CompletionHandler2 = null;
			}

			public ActivationHandler(T activation, U view, Action<V, X> completion2)
			{
				Activation = activation;
				ActivationView = view;
				CompletionHandler1 = null;
				CompletionHandler2 = completion2;
			}
		}
	}
}

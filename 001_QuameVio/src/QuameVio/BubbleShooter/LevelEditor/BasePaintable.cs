/*
 * Provides the shared base for level editor painting tools. It reports clicks on its own
 * GameObject through events, owns an optional preview object, and tracks whether the pointer is
 * hovering with it. Subclasses implement OnClick to change the board at a hex grid position, and
 * override the hover methods to show or move the preview. The base hover methods only keep
 * isHovering up to date, so overrides of Enter and Exit call them.
 */
using System;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	[RequireComponent(typeof(EventTrigger))]
	[SelectionBase]
	public abstract class BasePaintable : MonoBehaviour, IPaintable, IPointerClickHandler, INeedLevelEditorIcon
	{
		[SerializeField] protected GameObject previewPrefab;
		[SerializeField] protected string m_iconKey;
		/// <summary>
		/// If this value is true, when hovering, the paintable will
		/// create a preview but it wont do anything.
		/// Good for producing single clicks only actions.
		/// </summary>
		[SerializeField] protected bool m_clickOnly;

		/// <summary>
		/// Raised from OnPointerClick with this paintable when its own GameObject gets a left click
		/// through the EventSystem; this is separate from OnClick, which acts on the board.
		/// </summary>
		public event Action<BasePaintable> LeftClickEvent;
		public event Action<BasePaintable> RightClickEvent;

		public string iconKey
		{
			get
			{
				return m_iconKey;
			}
		}

		public bool clickOnly
		{
			get
			{
				return m_clickOnly;
			}
		}

		GameObject m_preview;

		/// <summary>
		/// Instantiated from previewPrefab on first access and then cached; while no prefab is
		/// assigned it stays null and is rechecked on each access.
		/// </summary>
		protected GameObject preview
		{
			get
			{
				if (m_preview == null && previewPrefab != null)
				{
					m_preview = Instantiate(previewPrefab);
				}

				return m_preview;
			}
		}

		protected virtual void Awake()
		{
			// Reading preview here creates the instance at startup and hides it until a hover
			// override activates it.
			if (preview)
			{
				preview.SetActive(false);
			}
		}

		protected virtual void OnRightClick(PointerEventData eventData)
		{
			if (RightClickEvent != null)
			{
				RightClickEvent.Invoke(this);
			}
		}

		protected virtual void OnLeftClick(PointerEventData eventData)
		{
			if (LeftClickEvent != null)
			{
				LeftClickEvent.Invoke(this);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Only the left and right buttons are routed; a middle click is ignored.
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				OnLeftClick(eventData);
			}
			else if (eventData.button == PointerEventData.InputButton.Right)
			{
				OnRightClick(eventData);
			}
		}

		public bool isHovering
		{
			get;
			protected set;
		}

		public abstract void OnClick(LevelEditor levelEditor, VectorHex gridPosition);

		public virtual void OnHoverEnter(LevelEditor levelEditor, VectorHex gridPosition)
		{
			isHovering = true;
		}

		public virtual void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition)
		{ }

		public virtual void OnHoverExit(LevelEditor levelEditor)
		{
			isHovering = false;
		}
	}
}

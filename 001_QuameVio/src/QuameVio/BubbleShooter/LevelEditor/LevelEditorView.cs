using UnityEngine;
using QuameVio.Windowing;

namespace QuameVio.BubbleShooter.LevelEditor
{
	// Hands the editor's view model on to the tool panel and the selection box, and feeds it the
	// mouse every frame.
	public class LevelEditorView : BaseView<LevelEditorViewModel>
	{
		[SerializeField]
		private RightToolsPanelView m_rightToolsPanelView;
		[SerializeField]
		private SelectionBoxView m_selectionBoxView;

		protected override void RefreshView()
		{
			if (ViewModel == null)
			{
				return;
			}

			if (m_rightToolsPanelView != null && !ReferenceEquals(m_rightToolsPanelView.ViewModel, ViewModel))
			{
				m_rightToolsPanelView.ViewModel = ViewModel;
			}

			if (m_selectionBoxView != null && !ReferenceEquals(m_selectionBoxView.ViewModel, ViewModel))
			{
				m_selectionBoxView.ViewModel = ViewModel;
			}
		}

		protected override void RefreshProperty(string key)
		{
		}

		private void Update()
		{
			if (ViewModel != null)
			{
				ViewModel.UpdateInput();
			}
		}
	}
}

/*
 * Connects the level editor's right-hand tool panel to its view model. Button clicks and the
 * negative-space toggle are forwarded to view-model commands, and the L, A and D keys trigger the
 * same commands from the keyboard. RefreshView also runs on every property change. It rebinds
 * listeners only when the view model instance changes, then repaints the selection button colours
 * and the toggle state, and sets whether the rotate and flip buttons can be clicked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuameVio.Windowing;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class RightToolsPanelView : BaseView<IRightToolsPanelViewModel>
	{
		[SerializeField]
		private Button mSelectionToolButton;
		[SerializeField]
		private Button mRotateClockwiseButton;
		[SerializeField]
		private Button mRotateCounterClockwiseButton;
		[SerializeField]
		private Button mHorizontalFlipButton;
		[SerializeField]
		private Button mVerticalFlipButton;
		[SerializeField]
		private Toggle mNegSpaceToggle;
		[SerializeField]
		private ColorBlock mNormalColorBlock;
		[SerializeField]
		private ColorBlock mHighlightedColorBlock;

		/// <summary>
		/// Holds the view model that currently has listeners attached, so they can later be removed
		/// from that same instance.
		/// </summary>
		private IRightToolsPanelViewModel _mCachedViewModel;

		private void Bind(IRightToolsPanelViewModel vm)
		{
			mSelectionToolButton.onClick.AddListener(vm.ToggleSelectionTool);
			mRotateClockwiseButton.onClick.AddListener(vm.RotateSelectionClockwise);
			mRotateCounterClockwiseButton.onClick.AddListener(vm.RotateSelectionCounterClockwise);
			mHorizontalFlipButton.onClick.AddListener(vm.FlipSelectionHorizontally);
			mVerticalFlipButton.onClick.AddListener(vm.FlipSelectionVertically);
			mNegSpaceToggle.onValueChanged.AddListener(vm.SetPasteNegativeSpace);
		}

		/// <summary>
		/// Must receive the same instance that was passed to Bind, because RemoveListener only
		/// detaches delegates that match the ones added.
		/// </summary>
		private void Unbind(IRightToolsPanelViewModel vm)
		{
			mSelectionToolButton.onClick.RemoveListener(vm.ToggleSelectionTool);
			mRotateClockwiseButton.onClick.RemoveListener(vm.RotateSelectionClockwise);
			mRotateCounterClockwiseButton.onClick.RemoveListener(vm.RotateSelectionCounterClockwise);
			mHorizontalFlipButton.onClick.RemoveListener(vm.FlipSelectionHorizontally);
			mVerticalFlipButton.onClick.RemoveListener(vm.FlipSelectionVertically);
			mNegSpaceToggle.onValueChanged.RemoveListener(vm.SetPasteNegativeSpace);
		}

		protected override void RefreshView()
		{
			// Rebinding only when the instance changes keeps listeners from piling up; otherwise
			// each refresh would add another copy, and one click would run the command several
			// times.
			if (ReferenceEquals(_mCachedViewModel, ViewModel) == false) {
				if (_mCachedViewModel != null) {
					Unbind(_mCachedViewModel);
				}

				_mCachedViewModel = ViewModel;

				if (_mCachedViewModel != null) {
					Bind(_mCachedViewModel);
				}
			}

			mSelectionToolButton.colors = ViewModel.SelectionToolActive ? mHighlightedColorBlock : mNormalColorBlock;
			mNegSpaceToggle.isOn = ViewModel.PasteNegativeSpace;

			// Rotating and flipping act on a selection, so these buttons can only be clicked while
			// the selection tool is active.
			mRotateClockwiseButton.interactable = ViewModel.SelectionToolActive;
			mRotateCounterClockwiseButton.interactable = ViewModel.SelectionToolActive;
			mHorizontalFlipButton.interactable = ViewModel.SelectionToolActive;
			mVerticalFlipButton.interactable = ViewModel.SelectionToolActive;
		}

		/// <summary>
		/// Every property change, whatever its key, repaints the whole panel.
		/// </summary>
		protected override void RefreshProperty(string key)
		{
			RefreshView();
		}

		/// <summary>
		/// Keyboard shortcuts for the panel: Shift reverses the variant. A rotates clockwise and
		/// Shift+A counter-clockwise; D flips horizontally and Shift+D vertically.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.L)) {
				ViewModel.ToggleSelectionTool();
			}

			if (Input.GetKeyDown(KeyCode.A)) {
				if (InputHelper.Shift) {
					ViewModel.RotateSelectionCounterClockwise();
				}
				else {
					ViewModel.RotateSelectionClockwise();
				}
			}

			if (Input.GetKeyDown(KeyCode.D)) {
				if (InputHelper.Shift) {
					ViewModel.FlipSelectionVertically();
				}
				else {
					ViewModel.FlipSelectionHorizontally();
				}
			}
		}
	}
}

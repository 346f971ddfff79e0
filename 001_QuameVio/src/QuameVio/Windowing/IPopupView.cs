/*
 * A view whose view model, constrained to IViewModel, can be read and replaced.
 */
namespace QuameVio.Windowing
{
	public interface IPopupView<T> where T : IViewModel
	{
		T ViewModel { get; set; }
	}
}

/*
 * Binds a MonoBehaviour view to a view model of type T. Assigning ViewModel moves the
 * PropertyChanged subscription from the old model to the new one when they implement
 * INotifyPropertyChanged, then redraws everything. Each later notification redraws only the named
 * property, through the RefreshView and RefreshProperty methods that subclasses supply.
 */
using System.ComponentModel;
using UnityEngine;

namespace QuameVio.Windowing
{
	public abstract class BaseView<T> : MonoBehaviour where T : class
	{
		private T m_viewModel;

		public T ViewModel
		{
			get { return m_viewModel; }
			set
			{
				// Reassigning the same instance skips this step, so the handler is never
				// subscribed twice. RefreshView still runs, including for null.
				if(!ReferenceEquals(m_viewModel, value))
				{
					INotifyPropertyChanged oldNotifier = m_viewModel as INotifyPropertyChanged;
					if(oldNotifier != null)
					{
						oldNotifier.PropertyChanged -= HandlePropertyChanged;
					}

					m_viewModel = value;

					INotifyPropertyChanged newNotifier = m_viewModel as INotifyPropertyChanged;
					if(newNotifier != null)
					{
						newNotifier.PropertyChanged += HandlePropertyChanged;
					}
				}
				RefreshView();
			}
		}

		protected abstract void RefreshView();

		protected abstract void RefreshProperty(string key);

		private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A destroyed view stops listening instead of refreshing.
			if(this == null)
			{
				INotifyPropertyChanged notifier = sender as INotifyPropertyChanged;
				if(notifier != null)
				{
					notifier.PropertyChanged -= HandlePropertyChanged;
				}
				return;
			}
			RefreshProperty(e.PropertyName);
		}
	}
}

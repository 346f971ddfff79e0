/*
 * MonoBehaviour base class for view models that raise PropertyChanged. SetProperty stores a value
 * and notifies only when it changes, using the calling property's name by default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuameVio.Windowing
{
	public abstract class MonoViewModel : MonoBehaviour, IViewModel, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Setting 5 over 5 returns false and raises no event.
			if(EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			// Copying the handler to a local first means an unsubscribe between the check and the
			// call cannot leave a null to invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			if(handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}

/*
 * Gives subclasses property-change notification: SetField stores a value and raises
 * PropertyChanged for one or more names, but only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace Dratavo.Updater
{
	[Serializable]
	public class BaseClass : INotifyPropertyChanged
	{
		#region Computed Properties

		// if the PropertyChanged handler has any sbuscriber
		protected PropertyChangedEventHandler PropertyChangedHandler
		{
			get { return PropertyChanged; }
		}

		#endregion

		#region SetField<T> Methods

		protected Boolean SetField<T>(ref T field, T value, string propertyName)
		{
			// When the type's default comparer finds the two values equal, the field is left
			// untouched and no event is raised.
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected bool SetField<T>(ref T field, T value, params string[] propertyNames)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			foreach (String name in propertyNames)
				OnPropertyChanged(name);

			return true;
		}

		#endregion

		#region Delegates and Events

		/// <summary>
		/// Subscribers are kept out of serialization, so a deserialized copy starts with none.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region OnPropertyChanged Methods

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The local copy keeps an unsubscribe between the null check and the call from leaving
			// a null delegate.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}

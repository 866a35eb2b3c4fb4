using System.ComponentModel;
using System.Windows;

namespace lanbevo
{
	/// <summary>
	/// PropertyChanged is raised only when a handler is attached.
	/// </summary>
	public abstract class BcNotifyable : INotifyPropertyChanged
	{
		/// <summary>
		/// All the bindings that watch this property
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Update the bindings for this property
		/// </summary>
		/// <param name="info">property to update</param>
		public void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public void NotifyPropertyChanged()
		{
			if (PropertyChanged != null)
			{
				// A null property name signals that all properties changed, so bindings refresh
				// every value.
				PropertyChanged(this, new PropertyChangedEventArgs(null));
			}
		}
	}
}

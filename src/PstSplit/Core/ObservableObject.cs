/*
 * Base for bindable objects: SetProperty stores a value and raises PropertyChanged with the
 * calling property's name, and does neither when the value is equal.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PstSplit.Core
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Aspose.Email.Storage.Pst.FolderInfo FolderInfo { get; set; }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // The false return lets setters run extra work only on a real change, as CreateNewPdf
            // does.
            if (Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}

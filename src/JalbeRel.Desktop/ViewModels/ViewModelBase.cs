/*
 * Base for the view models. SetProperty stores a value and raises PropertyChanged only when the
 * type's default equality finds it different, and returns whether it changed.
 * NotifyPropertyChanged raises the event for computed properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalbeRel.Desktop.ViewModels;

public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    protected void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

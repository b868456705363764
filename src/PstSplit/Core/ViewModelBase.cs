/*
 * Empty base view model; change notification comes from ObservableObject.
 */
namespace PstSplit.Core
{
    public class ViewModelBase : ObservableObject
    {

    }
}

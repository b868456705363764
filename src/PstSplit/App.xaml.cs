using System.Windows;
using LicenseApi;
using PstSplit.ToolDetails;
using PstSplit.Views;
namespace PstSplit;

public partial class App : Application
{
}

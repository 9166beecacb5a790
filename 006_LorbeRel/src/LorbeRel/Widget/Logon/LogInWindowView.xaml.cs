/*
 * Log-in form control that takes its view model as DataContext and copies the password box text
 * into that model on each change.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Logon
{
  public partial class LogInWindowView : UserControl
  {
    public LogInWindowView()
    {
      InitializeComponent();
    }

    public void SetViewModel(ILogInWindowViewModel viewModel)
    {
      DataContext = viewModel;
    }

    /// <summary>
    /// WPF's PasswordBox.Password is not bindable, so the text is pushed by hand; this only happens
    /// when DataContext is the concrete LogInWindowViewModel.
    /// </summary>
    private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
    {
      if (DataContext is LogInWindowViewModel viewModel)
        viewModel.LogInViewModel.Password = PasswordInput.Password;
    }
  }
}

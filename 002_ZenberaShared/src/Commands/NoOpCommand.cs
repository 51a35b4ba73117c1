namespace Zenbera.Shared.Commands;

using System;
using System.Windows.Input;

/// <summary>
/// A command that can always run and does nothing.
/// </summary>
public sealed class NoOpCommand : ICommand {
  public event EventHandler CanExecuteChanged { add { } remove { } }
  public bool CanExecute(object parameter) => true;
  public void Execute(object parameter) { }
}

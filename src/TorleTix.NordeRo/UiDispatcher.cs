/*
 * Runs an action synchronously on the WPF UI thread through the current application's dispatcher.
 */
using System;
using TorleTix.NordeRo.Application.Desktop;
using System.Windows;

namespace TorleTix.NordeRo;

public class UiDispatcher : IUiDispatcher
{
    public void Invoke(Action action)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(action);
    }
}

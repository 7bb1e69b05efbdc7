/*
 * Holds the dark-mode flag and pushes every assignment to SchemeStream, even an unchanged value;
 * late subscribers see only later assignments.
 */
using System.Reactive.Subjects;

namespace Torvilix.ErpLight.Client.Services;

public class ThemeService
{
    private bool _isDarkMode;
    private readonly Subject<bool> _themeSubject = new();

    public bool IsDarkMode
    {
        get => _isDarkMode;
        set
        {
            _isDarkMode = value;
            _themeSubject.OnNext(value);
        }
    }

    public IObservable<bool> SchemeStream => _themeSubject;
}

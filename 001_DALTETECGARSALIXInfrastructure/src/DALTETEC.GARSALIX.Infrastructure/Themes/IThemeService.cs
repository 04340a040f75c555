using System.Collections.Generic;

namespace DALTETEC.GARSALIX.Infrastructure.Themes
{
    /// <summary>
    /// Loads the application's theme resources.
    /// </summary>
    public interface IThemeService
    {
        Theme CurrentTheme { get; set; }

        List<Theme> Themes { get; }

        /// <summary>
        /// Run sets CurrentTheme, which LoadTheme needs before it can swap dictionaries.
        /// </summary>
        void Run();

        void LoadTheme(Theme theme);
    }
}

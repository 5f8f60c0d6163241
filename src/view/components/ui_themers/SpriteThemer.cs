/*
 * Tints the Image on the same GameObject with the colour of the sprite theme for ThemeId. The
 * theme is looked up through the ThemesProxy registered with the application facade.
 */
using UnityEngine;
using UnityEngine.UI;

using alsanex.ralleria.application;
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.view.components.ui_themers
{
    public class SpriteThemer : BaseThemer
    {
        public SpriteThemer() : base()
        {
        }

        public override BaseThemeVO ApplyTheme()
        {
            var themesProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("ThemesProxy") as ThemesProxy;
            if (themesProxy != null)
            {
                var theme = themesProxy.GetSpriteTheme(ThemeId);
                if (theme != null)
                {
                    var spriteComponent = gameObject.GetComponent<Image>();
                    if (spriteComponent != null)
                    {
                        // Only red, green and blue are replaced; the Image's current alpha is
                        // kept.
                        Color color = spriteComponent.color;
                        spriteComponent.color = new Color(theme.colorTheme.color.r, theme.colorTheme.color.g, theme.colorTheme.color.b, color.a);
                    }
                }

                // The theme is returned even when no Image exists on the object. The result is
                // null when the proxy or the theme is missing.
                return theme;
            }

            return null;
        }
    }
}

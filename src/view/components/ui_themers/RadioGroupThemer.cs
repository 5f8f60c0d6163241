using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.application;

namespace alsanex.ralleria.view.components.ui_themers {
  /// <summary>
  /// Themes every child named RadioButton_0, RadioButton_1 and so on. It stops at the first missing
  /// index, so a gap hides later buttons.
  /// </summary>
  internal class RadioGroupThemer : BaseThemer {

    
    // ----------------------------------------------------------------
    // Utilities
    /// <summary>
    /// Set the radio group's theme
    /// </summary>
    /// <returns>Theme object</returns>
    public override model.vo.BaseThemeVO ApplyTheme () {
      // retrieve the proxy that will provide the themes
      ThemesProxy themesProxy = RalleriaApplicationFacade.GetInstance ().RetrieveProxy ("ThemesProxy") as ThemesProxy;
      
      if (themesProxy != null) {

        // retrieve the actual theme
        model.vo.RadioGroupThemeVO theme = themesProxy.GetRadioGroupTheme (ThemeId);

        if (theme != null) {

          // finally, setup the text element
          int i = 0;
          // Only direct children are searched by name, so nested radio buttons are not themed.
          Transform radioButton = transform.Find("RadioButton_" + i);
          while (radioButton) {
            // set the theme for this radio button
            this.ApplyRadioButtonTheme(theme, radioButton.gameObject);
            
            // and get the next one
            i++;
            radioButton = transform.Find("RadioButton_" + i);
          }
        } // if theme

        // The theme is returned even when it is null, so callers cannot tell a missing proxy from
        // a missing theme.
        return theme;
      } // if proxy

      return null;
    } // ApplyTheme

    private void ApplyRadioButtonTheme(model.vo.RadioGroupThemeVO theme, GameObject button) {
      // Find returning null throws here before the null checks below are reached, so each button
      // must have all three children.
      GameObject activeImage = button.transform.Find("ActiveImage").gameObject;
      GameObject inactiveImage = button.transform.Find("InactiveImage").gameObject;
      GameObject label = button.transform.Find("Label").gameObject;
      
      if (activeImage != null) {
        Image image = activeImage.GetComponent<Image>();
        if (image != null) {
          if (theme.activeSprite != null){
            image.sprite = theme.activeSprite;
          }
          
          // Both images share one colour, so only the sprite differs between the active and
          // inactive states.
          image.color = theme.colorTheme.color;
        }
      }

      if (inactiveImage != null) {
        Image image = inactiveImage.GetComponent<Image>();
        if (image != null) {
          if (theme.inactiveSprite != null){
            image.sprite = theme.inactiveSprite;
          }
          
          image.color = theme.colorTheme.color;
        }
      }
      
      if (label != null) {
        Text text = label.GetComponent<Text>();
        if (text != null) {
          // As in LabelThemer, a label theme without a font keeps the label's font.
          if (theme.labelTheme.font != null) {
            text.font = theme.labelTheme.font;
            text.material = theme.labelTheme.font.material;
          }
          text.fontSize = theme.labelTheme.fontSize;
          text.color = theme.labelTheme.colorTheme.color;
        }
      }
    }
    // ----------------------------------------------------------------
  } // class RadioGroupThemer
} // namespace

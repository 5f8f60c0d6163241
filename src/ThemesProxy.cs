/*
 * Loads the themes resource when the proxy is registered, decodes it with MiniJSON, and turns each
 * entry of its "themes" array into a color, label, button, radio group or image theme stored by id
 * in one shared map. Label, button, radio group and image themes refer to other themes by id, and
 * these references are resolved while parsing. A referenced theme must therefore appear earlier in
 * the array, or the reference stays null. Fonts and sprites named by items are loaded from
 * Resources once and cached. After a successful parse it sends "ThemesUpdated", and the public
 * getters return a theme only when the id exists and has the requested kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PureMVC.Patterns;

using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.loaders;
using alsanex.ralleria.utilities.parsers;
using Logger = alsanex.ralleria.utilities.logging.Logger;


public class ThemesProxy : Proxy
{
	public const string NAME = "ThemesProxy";
	
	/// <summary>
	/// One map holds every theme kind, so ids must be unique across kinds; a later item reusing an
	/// id of any kind is dropped with a warning.
	/// </summary>
	private Dictionary<string, BaseThemeVO> _themeMap = new Dictionary<string, BaseThemeVO>();
	/// <summary>
	/// Caches fonts by resource name; a failed load is cached as null too, so the same name is
	/// never loaded twice.
	/// </summary>
	private Dictionary<string, Font> _fontMap = new Dictionary<string, Font>();
	/// <summary>
	/// Same caching as the font map, for sprites.
	/// </summary>
	private Dictionary<string, Sprite> _spriteMap = new Dictionary<string, Sprite>();
	
	public ThemesProxy()
		: base(NAME)
	{

	}

	//---------------------------------------------------------------------------
	override public void OnRegister()
	{
		// Registration with the facade starts the load; themes exist only after
		// OnSuccessfullyLoaded has parsed them, and a failed load leaves every getter returning
		// null.
		CachingLoader.Load("themes", "themes", OnSuccessfullyLoaded, OnLoadError);
	}

	//---------------------------------------------------------------------------
	protected void OnSuccessfullyLoaded(string id, string url, object data)
	{
		// The loader must deliver text here; any other payload type makes this cast throw.
		string content = (string)data;
		if(!ParseThemeFile(content))
		{
			Logger.LogError("Error parsing themes from resource file \"themes.json\"");
			// Logs the last MiniJSON error snippet after the message to show where decoding
			// stopped.
			Logger.LogError(MiniJSON.getLastErrorSnippet());
		}
	}

	//---------------------------------------------------------------------------
	protected void OnLoadError(string id)
	{
		Logger.LogError("Error loading themes resource file \"themes.json\"");
	}

	//---------------------------------------------------------------------------
	private bool ParseThemeFile(string themesFileContent)
	{
		// A failed decode returns false, which makes the caller log the MiniJSON error.
		Hashtable hash = (Hashtable)MiniJSON.jsonDecode(themesFileContent, false);
		if(hash == null)
		{
			return false;
		}

		// Without a "themes" key the method returns false and sends no notification; within the
		// array each item is handled on its own, and a bad item only logs a warning and is
		// skipped.
		if(hash["themes"] != null)
		{
			ArrayList themesArray = (ArrayList)hash["themes"];
			int themesSize = themesArray.Count;
			for(int i = 0; i < themesSize; i++)
			{
				Hashtable item = (Hashtable)themesArray[i];
				string type = (string)item["type"];
				// The position i goes into every warning so the faulty entry can be found in the
				// file.
				if(type == null)
				{
					Logger.LogWarning("Missing type specifier in theme item at position " + i);
					continue;
				}
				
				// Items are processed in array order, and reference lookups only see themes added
				// before them. Example: a label at position 0 naming color theme "primary" that is
				// defined at position 3 gets a null color theme.
				switch(type)
				{
				case "color":
					ColorThemeVO ctvo = LoadColorTheme(item, i);
					if(ctvo != null)
					{
						// First definition wins: a duplicate id keeps the stored theme and only
						// logs a warning; the other cases below follow the same rule.
						if(!_themeMap.ContainsKey(ctvo.id))
						{
							_themeMap.Add(ctvo.id, ctvo);
						}
						else
						{
							Logger.LogWarning("Duplicate theme id " + ctvo.id);
						}
					}
					break;
				case "label":
					LabelThemeVO ltvo = LoadLabelTheme(item, i);
					if(ltvo != null)
					{
						if(!_themeMap.ContainsKey(ltvo.id))
						{
							_themeMap.Add(ltvo.id, ltvo);
						}
						else
						{
							Logger.LogWarning("Duplicate theme id " + ltvo.id);
						}
					}
					break;
				case "button":
					ButtonThemeVO btvo = LoadButtonTheme(item, i);
					if(btvo != null)
					{
						if(!_themeMap.ContainsKey(btvo.id))
						{
							_themeMap.Add(btvo.id, btvo);
						}
						else
						{
							Logger.LogWarning("Duplicate theme id " + btvo.id);
						}
					}
					break;
				case "radio_group":
					RadioGroupThemeVO rgtvo = LoadRadioGroupTheme(item, i);
					if(rgtvo != null)
					{
						if(!_themeMap.ContainsKey(rgtvo.id))
						{
							_themeMap.Add(rgtvo.id, rgtvo);
						}
						else
						{
							Logger.LogWarning("Duplicate theme id " + rgtvo.id);
						}
					}
					break;
				case "image":
					SpriteThemeVO stvo = LoadSpriteTheme(item, i);
					if(stvo != null)
					{
						if(!_themeMap.ContainsKey(stvo.id))
						{
							_themeMap.Add(stvo.id, stvo);
						}
						else
						{
							Logger.LogWarning("Duplicate theme id " + stvo.id);
						}
					}
					break;
				default:
					Logger.LogWarning("Unknown theme type \"" + type + "\" in item at position " + i);
					break;
				}
			}
		}
		else
		{
			return false;
		}

        // Sent even when every item was skipped, as long as the "themes" key existed.
        SendNotification( "ThemesUpdated" );
		
		return true;
	}

	//---------------------------------------------------------------------------
	private ColorThemeVO LoadColorTheme(Hashtable item, int index)
	{
		if(item == null)
		{
			return null;
		}
		
		object idObject = item["id"];
		if(idObject == null)
		{
			Logger.LogWarning("Missing id value in color theme item at position " + index);
			return null;
		}
		string id = (string)idObject;
		
		// A missing "color" entry gives transparent black, because ParseColorObject treats null as
		// all channels 0.
		Color color = ParseColorObject((Hashtable)item["color"]);
		
		Color invertedColor = color;
		// Without an "invertColor" key the inverted color equals the normal color; a key present
		// with a null value yields transparent black instead.
		if(item.ContainsKey("invertColor"))
		{
			invertedColor = ParseColorObject((Hashtable)item["invertColor"]);
		}
		
		return new ColorThemeVO(id, color, invertedColor);
	}

	//---------------------------------------------------------------------------
	private Color ParseColorObject(Hashtable aColor)
	{
		// Missing channels default to 0, including alpha, so a color object without "a" is fully
		// transparent.
		byte r = 0;
		byte g = 0;
		byte b = 0;
		byte a = 0;
		if(aColor != null)
		{
			object red = aColor["r"];
			object green = aColor["g"];
			object blue = aColor["b"];
			object alpha = aColor["a"];
				
			// Channels are 0–255 integers; Convert.ToByte throws for values outside that range.
			r = (red != null) ? Convert.ToByte(red) : (byte)0;
			g = (green != null) ? Convert.ToByte(green) : (byte)0;
			b = (blue != null) ? Convert.ToByte(blue) : (byte)0;
			a = (alpha != null) ? Convert.ToByte(alpha) : (byte)0;
		}
		
        // Example: {"r":255,"g":128,"b":0,"a":255} becomes (1, 0.502, 0, 1).
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	//---------------------------------------------------------------------------
	private LabelThemeVO LoadLabelTheme(Hashtable item, int index)
	{
		if(item == null)
		{
			return null;
		}

		object idObject = item["id"];
		if(idObject == null)
		{
			Logger.LogWarning("Missing id value in label theme item at position " + index);
			return null;
		}
		string id = (string)idObject;
		
		// Stays null when there is no "colorTheme" key, or when the id is unknown, belongs to
		// another kind, or is defined later in the file.
		ColorThemeVO colorTheme = null;
		object colorObject = item["colorTheme"];
		if(colorObject != null)
		{
			string colorThemeId = (string)colorObject;
			colorTheme = GetColorTheme(colorThemeId);
		}

		Font font = null;
		object fontObject = item["font"];
		if(fontObject != null)
		{
			string fontName = (string)fontObject;
			if(fontName != null)
			{
				font = GetFont(fontName);
			}
		}
		
		// 24 is used when the item has no "fontSize" value.
		int fontSize = 24;
		object fontSizeObject = item["fontSize"];
		if(fontSizeObject != null)
		{
			fontSize = Convert.ToInt32(item["fontSize"]);
		}
		
		return new LabelThemeVO(id, colorTheme, font, fontSize);
	}
	
	//---------------------------------------------------------------------------
	private ButtonThemeVO LoadButtonTheme(Hashtable item, int index)
	{
		if(item == null)
		{
			return null;
		}
		
		object idObject = item["id"];
		if(idObject == null)
		{
			Logger.LogWarning("Missing id value in button theme item at position " + index);
			return null;
		}
		string id = (string)idObject;
		
		ColorThemeVO colorTheme = null;
		object colorObject = item["colorTheme"];
		if(colorObject != null)
		{
			string colorThemeId = (string)colorObject;
			colorTheme = GetColorTheme(colorThemeId);
		}
		
		// The label theme reference follows the same rule as the color theme: it must be defined
		// earlier in the array, or it stays null.
		LabelThemeVO labelTheme = null;
		object labelObject = item["labelTheme"];
		if(labelObject != null)
		{
			string labelThemeId = (string)labelObject;
			labelTheme = GetLabelTheme(labelThemeId);
		}
		
		// Sprite names are Resources paths, loaded through the shared sprite cache; each of the
		// four references is optional and stays null when absent or unresolved.
		Sprite defaultStateSprite = null;
		object defaultStateObject = item["defaultStateSprite"];
		if(defaultStateObject != null)
		{
			string defaultStateSpriteId = (string)defaultStateObject;
			defaultStateSprite = GetSprite(defaultStateSpriteId);
		}

		Sprite pressedStateSprite = null;
		object pressedStateObject = item["pressedStateSprite"];
		if(pressedStateObject != null)
		{
			string pressedStateSpriteId = (string)pressedStateObject;
			pressedStateSprite = GetSprite(pressedStateSpriteId);
		}
		
		return new ButtonThemeVO(id, colorTheme, labelTheme, defaultStateSprite, pressedStateSprite);
	}
	
	//---------------------------------------------------------------------------
	private RadioGroupThemeVO LoadRadioGroupTheme(Hashtable item, int index)
	{
		if(item == null)
		{
			return null;
		}
		
		object idObject = item["id"];
		if(idObject == null)
		{
			Logger.LogWarning("Missing id value in radio group theme item at position " + index);
			return null;
		}
		string id = (string)idObject;
		
		ColorThemeVO colorTheme = null;
		object colorObject = item["colorTheme"];
		if(colorObject != null)
		{
			string colorThemeId = (string)colorObject;
			colorTheme = GetColorTheme(colorThemeId);
		}
		
		LabelThemeVO labelTheme = null;
		object labelObject = item["labelTheme"];
		if(labelObject != null)
		{
			string labelThemeId = (string)labelObject;
			labelTheme = GetLabelTheme(labelThemeId);
		}
		
		// Active and inactive sprites follow the same rules as the button's state sprites.
		Sprite activeSprite = null;
		object activeObject = item["activeSprite"];
		if(activeObject != null)
		{
			string activeSpriteId = (string)activeObject;
			activeSprite = GetSprite(activeSpriteId);
		}
		
		Sprite inactiveSprite = null;
		object inactiveObject = item["inactiveSprite"];
		if(inactiveObject != null)
		{
			string inactiveSpriteId = (string)inactiveObject;
			inactiveSprite = GetSprite(inactiveSpriteId);
		}
		
		return new RadioGroupThemeVO(id, colorTheme, labelTheme, activeSprite, inactiveSprite);
	}
	
	//---------------------------------------------------------------------------
	private SpriteThemeVO LoadSpriteTheme(Hashtable item, int index)
	{
		if(item == null)
		{
			return null;
		}
		
		object idObject = item["id"];
		if(idObject == null)
		{
			Logger.LogWarning("Missing id value in sprite theme item at position " + index);
			return null;
		}
		string id = (string)idObject;
		
		// An image theme carries only its id and an optional color theme; no sprite is loaded for
		// it here.
		ColorThemeVO colorTheme = null;
		object colorObject = item["colorTheme"];
		if(colorObject != null)
		{
			string colorThemeId = (string)colorObject;
			colorTheme = GetColorTheme(colorThemeId);
		}
		
		return new SpriteThemeVO(id, colorTheme);
	}
	
	//---------------------------------------------------------------------------
	private Font GetFont(string fontName)
	{
		Font result = null;
		// An empty name returns null without touching the cache. The name must not be null; the
		// label loader checks this before calling.
		if(fontName.Length == 0)
		{
			return result;
		}
		
		if(_fontMap.ContainsKey(fontName))
		{
			result = _fontMap[fontName];
		}
		else
		{
			// Resources.Load returns null when no font exists at that path; that null is cached,
			// so later lookups of the same name return null without retrying.
			result = Resources.Load<Font>(fontName);
			_fontMap.Add(fontName, result);
		}
		
		return result;
	}
	
	//---------------------------------------------------------------------------
	private Sprite GetSprite(string spriteName)
	{
		Sprite result = null;
		if(spriteName.Length == 0)
		{
			return result;
		}
		
		if(_spriteMap.ContainsKey(spriteName))
		{
			result = _spriteMap[spriteName];
		}
		else
		{
			result = Resources.Load<Sprite>(spriteName);
			_spriteMap.Add(spriteName, result);
		}

		return result;
	}
	
	//---------------------------------------------------------------------------
	public ColorThemeVO GetColorTheme(string id)
	{
		// Dictionary lookups throw on a null id, so callers must pass a non-null id; an unknown id
		// returns null.
		if(!_themeMap.ContainsKey(id))
		{
			return null;
		}
		
		BaseThemeVO vo = _themeMap[id];
		// An id that belongs to another kind of theme also yields null rather than a wrong-type
		// object.
		if(vo.type != BaseThemeVO.ThemeType.THEME_COLOR)
		{
			return null;
		}
		
		return vo as ColorThemeVO;
	}
	
	//---------------------------------------------------------------------------
	public LabelThemeVO GetLabelTheme(string id)
	{
		if(!_themeMap.ContainsKey(id))
		{
			return null;
		}
		
		BaseThemeVO vo = _themeMap[id];
		if(vo.type != BaseThemeVO.ThemeType.THEME_LABEL)
		{
			return null;
		}
		
		return vo as LabelThemeVO;
	}
	
	//---------------------------------------------------------------------------
	public ButtonThemeVO GetButtonTheme(string id)
	{
		// Same lookup rules as GetColorTheme, filtered on THEME_BUTTON; the radio group and sprite
		// getters work the same way.
		if(!_themeMap.ContainsKey(id))
		{
			return null;
		}
		
		BaseThemeVO vo = _themeMap[id];
		if(vo.type != BaseThemeVO.ThemeType.THEME_BUTTON)
		{
			return null;
		}
		
		return vo as ButtonThemeVO;
	}
	
	//---------------------------------------------------------------------------
	public RadioGroupThemeVO GetRadioGroupTheme(string id)
	{
		if(!_themeMap.ContainsKey(id))
		{
			return null;
		}
		
		BaseThemeVO vo = _themeMap[id];
		if(vo.type != BaseThemeVO.ThemeType.THEME_RADIO_GROUP)
		{
			return null;
		}
		
		return vo as RadioGroupThemeVO;
	}

	//---------------------------------------------------------------------------
	public SpriteThemeVO GetSpriteTheme(string id)
	{
		if(!_themeMap.ContainsKey(id))
		{
			return null;
		}
		
		BaseThemeVO vo = _themeMap[id];
		if(vo.type != BaseThemeVO.ThemeType.THEME_SPRITE)
		{
			return null;
		}
		
		return vo as SpriteThemeVO;
	}
}

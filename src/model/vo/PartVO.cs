using System;
using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A part of a bike (accessory or standard part) with its rules. Two PartVOs are equal when
	/// their IDs are, so a copy stands for the part it was copied from in list lookups.
	/// </summary>
	public class PartVO : ICloneable
	{
		public string ID { get; set; }
		public string ParentID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int ComponentID { get; set; }
		public float Price { get; set; }
		public string PartCategory { get; set; }
		public string PartCategoryTranslated { get; set; }
		public string PartType { get; set; }
		public string SelectedColorKey { get; set; }
		public bool DefaultPart { get; set; }
		public bool EmptyPart { get; set; }
		public List<PartColorDetailsVO> Colors { get; set; }
		public List<PartVO> Required { get; set; }
		public List<string> Conflicting { get; set; }
		public List<string> ComponentsToMakeStreetLegal { get; set; }
		public List<PartVO> StreetLegal { get; set; }
		public List<PartVO> Optionals { get; set; }

		public PartVO()
		{
			// Category and type are lowered without a null check, so they start empty.
			PartCategory = string.Empty;
			PartType = string.Empty;
		}

		/// <summary>
		/// Copies every value; the lists are new lists holding the same items, so adding to the
		/// copy's lists leaves the original's unchanged.
		/// </summary>
		public PartVO(PartVO aPart)
		{
			ID = aPart.ID;
			ParentID = aPart.ParentID;
			Name = aPart.Name;
			Description = aPart.Description;
			ComponentID = aPart.ComponentID;
			Price = aPart.Price;
			PartCategory = aPart.PartCategory;
			PartCategoryTranslated = aPart.PartCategoryTranslated;
			PartType = aPart.PartType;
			SelectedColorKey = aPart.SelectedColorKey;
			DefaultPart = aPart.DefaultPart;
			EmptyPart = aPart.EmptyPart;
			Colors = aPart.Colors != null ? new List<PartColorDetailsVO>(aPart.Colors) : null;
			Required = aPart.Required != null ? new List<PartVO>(aPart.Required) : null;
			Conflicting = aPart.Conflicting != null ? new List<string>(aPart.Conflicting) : null;
			ComponentsToMakeStreetLegal = aPart.ComponentsToMakeStreetLegal != null ? new List<string>(aPart.ComponentsToMakeStreetLegal) : null;
			StreetLegal = aPart.StreetLegal != null ? new List<PartVO>(aPart.StreetLegal) : null;
			Optionals = aPart.Optionals != null ? new List<PartVO>(aPart.Optionals) : null;
		}

		public object Clone()
		{
			return new PartVO(this);
		}

		public override bool Equals(object aOther)
		{
			PartVO lOther = aOther as PartVO;
			return lOther != null && lOther.ID == ID;
		}

		public override int GetHashCode()
		{
			return ID != null ? ID.GetHashCode() : 0;
		}

		/// <summary>
		/// Index in Colors of the selected colour; with no colour selected, or one not in Colors,
		/// the first colour (0).
		/// </summary>
		public int GetSelectedColorIndex()
		{
			if (Colors != null && SelectedColorKey != null)
			{
				for (int i = 0; i < Colors.Count; i++)
				{
					if (Colors[i].Key == SelectedColorKey)
					{
						return i;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Part code of the colour variation aColorKey, or null when the part has no such colour.
		/// </summary>
		public string GetVariationCodeOfColor(string aColorKey)
		{
			if (Colors != null)
			{
				foreach (PartColorDetailsVO lColor in Colors)
				{
					if (lColor.Key == aColorKey)
					{
						return lColor.VariationPartCode;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A part offered in colours is sold as its selected variation (the views show that
		/// variation's part code), so it costs the variation's price; otherwise its own price.
		/// </summary>
		public float GetPriceFloat()
		{
			if (Colors != null && Colors.Count > 0)
			{
				return Colors[GetSelectedColorIndex()].VariationPrice;
			}
			return Price;
		}

		/// <summary>
		/// The price formatted as a configuration's accessory total is, through ModelConfigVO:
		/// "N/A" for 0 and for a default part.
		/// </summary>
		public string GetPriceString()
		{
			ModelConfigVO lConfig = new ModelConfigVO();
			lConfig.Parts.Add(this);
			return lConfig.GetPrice(false, null);
		}
	}
}

using System.Collections;
using System.Collections.Generic;

using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A bike model from the segment feed, with the parts, categories, specifications and gallery
	/// the later feeds add. Parts, Categories, Specs and Assets stay null until loaded; the trees
	/// are built once the product data is complete.
	/// </summary>
	public class ModelVO
	{
		/// <summary>
		/// The parts of one part type.
		/// </summary>
		public class PartListVO
		{
			public List<PartVO> parts = new List<PartVO>();
		}

		/// <summary>
		/// The number of parts in one category and the part types it holds.
		/// </summary>
		public class CategoryListVO
		{
			public int partCount;
			public List<string> partTypes;
		}

		public int ID { get; set; }
		public string Code { get; set; }
		public float Power { get; set; }
		public float EngineSize { get; set; }
		public bool OutOfStock { get; set; }
		public string Currency { get; set; }
		public string DefaultModelColor { get; set; }
		public ModelDetailsVO ModelDetails { get; set; }
		public ModelPriceDetailsVO PriceDetails { get; set; }
		public List<ModelVersionVO> ModelVersions { get; set; }
		public List<ModelColorDetailsVO> ColorDetails { get; set; }
		public List<string> DefaultPartTypes { get; set; }
		public List<string> LicenseCodes { get; set; }
		public List<PartVO> Parts { get; set; }
		public Hashtable Categories { get; set; }
		public List<ModelSpecsVO> Specs { get; set; }
		public List<ModelAssetVO> Assets { get; set; }
		public Dictionary<string, PartListVO> PartsTree { get; set; }
		public Dictionary<string, CategoryListVO> CategoryTree { get; set; }

		public ModelVO()
		{
			ModelVersions = new List<ModelVersionVO>();
			ColorDetails = new List<ModelColorDetailsVO>();
		}

		/// <summary>
		/// Power as a number in the current locale's format, for example "73.4"; the unit is
		/// added by the view.
		/// </summary>
		public string PowerString
		{
			get { return Power.ToString("0.#", LocalizationProxy.NumberFormat); }
		}

		public string EngineSizeString
		{
			get { return EngineSize.ToString("0.#", LocalizationProxy.NumberFormat); }
		}

		/// <summary>
		/// True when one of the model's versions has ABS.
		/// </summary>
		public bool HasAbsOption
		{
			get
			{
				foreach (ModelVersionVO lVersion in ModelVersions)
				{
					if (lVersion.IsABS)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Counts the parts whose category is aCategory, ignoring case.
		/// </summary>
		public int GetPartCountOfCategory(string aCategory)
		{
			int lCount = 0;
			if (Parts != null && aCategory != null)
			{
				foreach (PartVO lPart in Parts)
				{
					if (lPart.PartCategory.ToLower() == aCategory.ToLower())
					{
						lCount++;
					}
				}
			}
			return lCount;
		}

		/// <summary>
		/// The model's paint with key aKey, or null.
		/// </summary>
		public ModelColorDetailsVO GetModelColorOfKey(string aKey)
		{
			foreach (ModelColorDetailsVO lColor in ColorDetails)
			{
				if (lColor.Key == aKey)
				{
					return lColor;
				}
			}
			return null;
		}

		/// <summary>
		/// Price of the bike in paint aColorKey. The version with (or without) ABS as asked, else
		/// the first version, gives the base price and the paints when it has them; otherwise the
		/// model's base price and paints are used. The paint's price is added to the base.
		/// </summary>
		public float GetModelPrice(string aColorKey, bool aABS)
		{
			float lPrice = PriceDetails != null ? PriceDetails.FirstCurrencyPrice : 0f;
			List<ModelColorDetailsVO> lColors = ColorDetails;

			ModelVersionVO lVersion = null;
			foreach (ModelVersionVO lVer in ModelVersions)
			{
				if (lVer.IsABS == aABS)
				{
					lVersion = lVer;
					break;
				}
			}
			if (lVersion == null && ModelVersions.Count > 0)
			{
				lVersion = ModelVersions[0];
			}

			if (lVersion != null)
			{
				if (lVersion.Price > 0)
				{
					lPrice = lVersion.Price;
				}
				if (lVersion.ColorDetails.Count > 0)
				{
					lColors = lVersion.ColorDetails;
				}
			}

			if (aColorKey != null)
			{
				foreach (ModelColorDetailsVO lColor in lColors)
				{
					if (lColor.Key == aColorKey)
					{
						lPrice += lColor.Price;
						break;
					}
				}
			}

			return lPrice;
		}

		/// <summary>
		/// The price formatted as a configuration's price is, through ModelConfigVO; a null
		/// aColorKey prices the model's default paint.
		/// </summary>
		public string GetPriceString(string aColorKey, bool aABS)
		{
			ModelConfigVO lConfig = new ModelConfigVO();
			lConfig.ModelData = this;
			lConfig.ModelColor = aColorKey;
			lConfig.IsABSModel = aABS;
			return lConfig.GetPrice(true, null);
		}

		/// <summary>
		/// The model's part with ID aId, or null.
		/// </summary>
		public PartVO GetPartOfId(string aId)
		{
			if (Parts != null)
			{
				foreach (PartVO lPart in Parts)
				{
					if (lPart.ID == aId)
					{
						return lPart;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The parts of type aPartType (the tree is keyed in lower case), or null.
		/// </summary>
		public PartListVO GetPartListOfPartType(string aPartType)
		{
			PartListVO lList = null;
			if (PartsTree != null && aPartType != null)
			{
				PartsTree.TryGetValue(aPartType.ToLower(), out lList);
			}
			return lList;
		}
	}
}

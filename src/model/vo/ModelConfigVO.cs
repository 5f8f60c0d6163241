/*
 * Holds one saved or editable bike configuration: the chosen model, colour, ABS flag, parts list
 * and the user and dealer details of a transfer. GetPrice adds the model price for the chosen or
 * default colour to the prices of non-default parts that are not excluded, and FormatPrice turns
 * the total into display text. The path helpers build resource paths from the model code.
 */
using UnityEngine;
using System.Collections.Generic;

using alsanex.ralleria.model.proxies;


namespace alsanex.ralleria.model.vo {	
	
	public class ModelConfigVO {

		public class TransferUserInfo {
			public int Id { get; set; }
			public string Prefix { get; set; }
			public string FirstName { get; set; }
			public string LastName { get; set; }
			public string EmailAddress { get; set; }

			/// <summary>
			/// Ids start at -1 and strings start empty, so unset fields read as -1 or empty rather
			/// than null.
			/// </summary>
			public TransferUserInfo() {
				this.Id = -1;
				this.Prefix = string.Empty;
				this.FirstName = string.Empty;
				this.LastName = string.Empty;
				this.EmailAddress = string.Empty;
			}
		}

		public class TransferDealerInfo {
			public int Id { get; set; }
			public string Name { get; set; }
			public int Number { get; set; }
			public string VicinityId { get; set; }
			public bool InStore { get; set; }

			public TransferDealerInfo() {
				this.Id = -1;
				this.Name = string.Empty;
				this.Number = -1;
				this.VicinityId = string.Empty;
				this.InStore = false;
			}
		}
		
		public int index { get; set; }
		public string Segment { get; set; }
		public int Id { get; set; }
		public string ModelId { get; set; }
		public string ModelCode { get; set; }
		public string ModelProductId { get; set; }
		public string ModelName { get; set; }
		public string ModelColor { get; set; }
		public bool IsChanged { get; set; }
		public bool IsSaved { get; set; }
		public bool IsABSModel { get; set; }
		public ModelVO ModelData { get; set; }
		public List<PartVO> Parts { get; set; }
		public bool IsDealerConfig { get; set; }
		public bool IsUserConfig { get; set; }
		public int TransferId { get; set; }
		public bool IsFavorite { get; set; }
		public string LastModDate { get; set; }

		/// <summary>
		/// Each instance creates both info objects, so they are not null unless they are
		/// reassigned.
		/// </summary>
		public TransferUserInfo UserInfo = new TransferUserInfo();
		public TransferDealerInfo DealerInfo = new TransferDealerInfo();

		public string DefaultModelColor {
			// Yields null when there is no ModelData or it has no default colour.
			get { return (ModelData != null && ModelData.DefaultModelColor != null) ? ModelData.DefaultModelColor : null; }
		}
		
		public ModelConfigVO() {
			this.index = -1;
			this.IsChanged = false;
			this.IsSaved = false;
			this.IsABSModel = false;
			this.Parts = new List<PartVO>();
			this.IsDealerConfig = false;
			this.IsUserConfig = false;
			this.TransferId = 0;
			this.IsFavorite = false;
		}
		
		/// <summary>
		/// Counts only the parts whose DefaultPart is false, which are the same parts that GetPrice
		/// can add.
		/// </summary>
		public int GetAccessoryCount() {
			int lCount = 0;
			
			foreach(PartVO partVO in Parts) {
				if(!partVO.DefaultPart) {
					lCount++;
				}
			}
			
			return lCount;
		}
		
		public string GetShareBikeLogoPath() {
			// Without ModelData or a model code, the path ends at "Logo_" with nothing after it.
			return "Segments/Current/Resources/UI/Share/Logo_" + ((ModelData != null && ModelData.Code != null) ? ModelData.Code : string.Empty);
		}
		
		public string GetBikeLogoPath() {
			return "Segments/Current/Resources/BikeImages/Logo_" + ((ModelData != null && ModelData.Code != null) ? ModelData.Code : string.Empty);
		}
		
		public string GetBikeImagePath() {
			return "Segments/Current/Resources/BikeImages/" + ((ModelData != null && ModelData.Code != null) ? ModelData.Code : string.Empty);
		}		
		
		/// <summary>
		/// Example: a model price of 1000 with non-default parts priced 50 and 20, where the 20
		/// part is excluded by ID, gives 1050. Each item in excludedParts is cast to PartVO.
		/// </summary>
		public string GetPrice(bool aIncludeBike = true, System.Collections.ArrayList excludedParts = null) {
			float lPrice = 0;

			if (aIncludeBike && ModelData != null) {
				string lModelColor = DefaultModelColor;
				// A set ModelColor overrides the default colour.
				if(ModelColor != null) {
					lModelColor = ModelColor;
				}
				
				lPrice += ModelData.GetModelPrice(lModelColor, IsABSModel);
			}

			foreach(PartVO partVO in Parts) {
				if(!partVO.DefaultPart) {
					bool lExclude = false;

					if(excludedParts != null) {
						foreach(PartVO excludedVO in excludedParts) {
							if(partVO.ID == excludedVO.ID) {
								lExclude = true;
								break;
							}
						}
					}

					if(!lExclude) {
						lPrice += partVO.GetPriceFloat();
					}
				}
			}
			
			return FormatPrice(lPrice);
		}
		
		protected string FormatPrice(float aPrice) {
			string tPrice = "N/A";
			// A total of zero or less gives "N/A".
			if(aPrice > 0) {
				if(LocalizationProxy.NumberFormat != null) {
					tPrice = aPrice.ToString ("C", LocalizationProxy.NumberFormat);
				} else {
					// With no NumberFormat, the text has no currency symbol.
					tPrice = aPrice.ToString("0.00"); // Default to 2 decimal places
				}
			}
			return tPrice;
		}
	}
}

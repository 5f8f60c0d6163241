/*
 * Scene component that shows or hides garage detail and flare groups. It also swaps the screen
 * material and painting textures to match a model code, loading them from Resources. Each method
 * does nothing for an unassigned object.
 */
using UnityEngine;
using alsanex.ralleria.utilities.logging;


namespace alsanex.ralleria.view.components
{
	public class EnvironmentBehavior : MonoBehaviour
	{
		public GameObject MyGarageObjects;
		public GameObject MyFlareObjects;
		public GameObject MyScreenObject;
		public GameObject MyPaintingObject;
		
		
		public void EnableDetails( bool aShow )
		{
			if( MyGarageObjects == null )
			{
				return;
			}
			
			MyGarageObjects.SetActive( aShow );
		}
		
		
		public void EnableFlares( bool aShow )
		{
			if( MyFlareObjects == null )
			{
				return;
			}
			
			MyFlareObjects.SetActive( aShow );
		}
		
		
		public void UpdateModelScreen( string aModelCode )
		{
			// For code "X1" this loads "Materials/SS_Screen_X1". A missing resource makes
			// Instantiate throw, which is caught and logged.
			if ( MyScreenObject != null && MyScreenObject.renderer != null )
			{
				string theMatName = "Materials/SS_Screen_"+aModelCode;
				try
				{
					Material[] theMats = MyScreenObject.renderer.materials;
					Material theMat = (Material) Instantiate(Resources.Load(theMatName));
					if (theMat != null && theMats.Length > 0)
					{
						// Only the first material slot is replaced. The array is assigned back
						// because renderer.materials returns a copy.
						theMats[0] = theMat;
                    	MyScreenObject.renderer.materials = theMats;
					}
				}
				catch( System.Exception e )
				{
					Logger.LogWarning( "Material not found: {0} : {1}", theMatName, e);
				}
			}
			if ( MyPaintingObject != null && MyPaintingObject.renderer != null )
			{
				try
				{
					Material[] matBody = MyPaintingObject.renderer.materials;
					// Needs at least six materials. Slots 5, 4 and 3 receive paintings 1, 2 and 3,
					// for example "Textures/ST_Painting1_X1" in slot 5. A missing texture throws,
					// ending the loop and skipping the reassignment.
					if ( matBody.Length > 5)
					{
						int imgNum = 1;
						for ( int i = 5; i > 2; i-- )
						{
							string theTexName = "Textures/ST_Painting"+imgNum+"_"+aModelCode;
							Texture theTex = (Texture) Instantiate(Resources.Load(theTexName));
							if ( theTex != null )
							{
								matBody[i].mainTexture = theTex;
							}
							imgNum++;
						}
						MyPaintingObject.renderer.materials = matBody;
					}
				}
				catch( System.Exception e )
				{
					Logger.LogWarning( "Texture not found: {0}", e);
				}
			}
		}
	}

}

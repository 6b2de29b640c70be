using UnityEngine;


/// <summary>
/// This class runs in the scene at all times, and sits off-camera.
/// Any other scene may request it to render a tag texture to be used on a prop.
/// </summary>
public class JRenderTag : MonoBehaviour
{

	public const int TEX_SIZE = 256;
	
	public Camera			renderCamera;
	public Material			backgroundColour;
	public TextMesh			title;
	public TextMesh			content;
	
	
	/// <summary>
	/// Set in Awake; until then RenderTag throws because this is null.
	/// </summary>
	private static JRenderTag self;
	
	void Awake()
	{
		self = this;
		// Disabled so it draws only when RenderTag calls Render.
		renderCamera.enabled = false; // disable it 
	}

	public static void RenderTag( Color bg, string title, string contents, ref Texture2D texture )
	{
		if( texture != null )
		{
			// If the texture is the wrong resolution, throw it away
			if( texture.width != TEX_SIZE || texture.height != TEX_SIZE )
			{
				Texture2D.DestroyImmediate( texture );
				texture = null;
			}
		}
		
		if( texture == null )
		{
			// RGB24 without mipmaps, so the tag has no alpha.
			texture = new Texture2D( TEX_SIZE,TEX_SIZE,TextureFormat.RGB24,false );
		}
		
		// Write out the text!
		
		self.title.text		= title;
		self.title.font.material.color = Color.black;
		self.content.text	= contents;
		self.content.font.material.color = Color.black;
		
		// Set the background
		self.backgroundColour.color = bg;
		
		RenderTexture tempRt = RenderTexture.GetTemporary(TEX_SIZE,TEX_SIZE);
		
		// Render to it.
		self.renderCamera.targetTexture = tempRt;
		self.renderCamera.Render();
		// protect the Active RenderTexture from havoc
		RenderTexture activeRenderTexture = RenderTexture.active;
		// ReadPixels reads from the active RenderTexture, hence the swap here and the restore
		// after.
		RenderTexture.active = tempRt; // replace it so ReadPixels reads from the rendered texture
		// copy the pixel data to our texture we supplied earlier for the result
		texture.ReadPixels (new Rect (0, 0, TEX_SIZE, TEX_SIZE), 0, 0);
		// Without Apply the pixels stay on the CPU side and the texture shows old content.
		texture.Apply(); // commit it
		// restore the Active RenderTexture
		RenderTexture.active = activeRenderTexture;
		// release the temporarily created RenderTexture
		self.renderCamera.targetTexture = null;
		RenderTexture.ReleaseTemporary(tempRt);
		// release 
		tempRt = null;
	}
		
}

/*
 * Drives a cloud shell mesh. Awake gives the renderer a new material from shader unless
 * overrideMat is set with a material assigned. Setup sizes the shell from atmosphere height and
 * pushes cloud parameters only into that generated material. Before each render, the render queue
 * and the object's world position are sent.
 */
using UnityEngine;

/// <summary>
/// A volumetric cloud shell shader.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
public class Clouds : MonoBehaviour
{
  public Shader shader;

  public Material myMat;
  private bool setupMat;

  public bool overrideMat;
  public bool overrideScale;

  void Awake()
  {
    if(myMat == null || !overrideMat)
    {
      MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
      mr.sharedMaterial = new Material(shader);
      myMat = mr.sharedMaterial;
      setupMat = true;
    }
  }

  public void Setup(float atmoHeight, float cloudDensity, Texture cloudTexture1, Texture cloudTexture2, float cloudSpeed, Color cloudColor, Gradient densityColor, Gradient twilightColor, float tiling)
  {
    if(!overrideScale)
    {
      // An atmoHeight of 20 gives a scale factor of 2.
      float scale = 1f + (0.05f * atmoHeight);
      transform.localScale = scale.asVector3();
    }


    if(setupMat)
    {
      myMat.SetFloat("cloudDensity", cloudDensity);
      myMat.SetTexture("cloudTexture1", cloudTexture1);
      myMat.SetTexture("cloudTexture2", cloudTexture2);
      myMat.SetColor("cloudColor", cloudColor);
      // The speed passed to the shader is divided by 30, so a cloudSpeed of 30 becomes 1.
      myMat.SetFloat("speed", cloudSpeed / 30f);
      myMat.SetFloat("tiling", tiling);
    }
  }

  void OnWillRenderObject()
  {
    UpdateShader();
  }

  void UpdateShader()
  {
    // 3001 places the clouds just after Unity's default Transparent queue of 3000.
    myMat.renderQueue = 3001;
    myMat.SetVector("objPos", transform.position);
  }
}

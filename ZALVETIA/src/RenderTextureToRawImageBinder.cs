/*
 * Shows an injected RenderTexture binding in this object's RawImage: each service change enables
 * the image only while the binding is bound, assigns the bound texture, and, when preserveAspect
 * is set, sizes the image to its parent.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

 public class RenderTextureToRawImageBinder : InitializationBehaviour
 {
     RawImage rawImage;
     [Injected] IBinding<RenderTexture> renderTextureBinding;
     [SerializeField] string renderTextureBindingName;
     [SerializeField]
     bool preserveAspect;

     protected override IEnumerable AwakeEx()
     {
         yield return WaitAll(base.AwakeEx(), this.GetService(out renderTextureBinding, renderTextureBindingName));

         this.rawImage = GetComponent<RawImage>();
     }

     protected override void OnServiceChanged()
     {
         base.OnServiceChanged();
         this.rawImage.enabled = renderTextureBinding.IsBound;
         rawImage.texture = renderTextureBinding.Data;
         if(preserveAspect)
            rawImage.SizeToParent();
     }
 }

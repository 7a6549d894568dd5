/*
 * Gives an object hierarchy its own copies of its renderers' materials and lets every renderer be
 * switched to another material and back. CreateAndLink reuses or adds the component and runs
 * Setup. Setup links every mesh and skinned renderer, inactive ones included, to a copy from Get.
 * Get caches one copy per source material in Instances, so renderers that share a material also
 * share its copy, and OnDestroy frees every cached copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialController : MonoBehaviour {
    /// <summary>
    /// Ties a renderer to the copy it got at setup, so RevertMaterial can put that copy back after
    /// a swap.
    /// </summary>
    public class MaterialLink {
        public Renderer renderer;
        public Texture defaultTexture;
        private Material Instantiated;
        public MaterialLink(Renderer renderer, Material Instantiated) {
            this.Instantiated = Instantiated;
            this.renderer = renderer;
            this.renderer.sharedMaterial = Instantiated;
        }
        public void SetMaterial(Material mat) {
            renderer.sharedMaterial = mat;
        }
        public void RevertMaterial() {
            renderer.sharedMaterial = Instantiated;
        }
    }
    public MaterialLink[] links = new MaterialLink[0];
    /// <summary>
    /// With -1, copies keep their shader's own queue, and SetMaterial assigns swapped materials
    /// directly without copying them.
    /// </summary>
    private int RenderQueue = -1;
    public static MaterialController CreateAndLink(GameObject baseObj, int renderQueue = -1) {
        MaterialController mc = baseObj.GetComponent<MaterialController>();
        if(!mc) {
            mc = baseObj.AddComponent<MaterialController>();
        }
        mc.Setup(baseObj, renderQueue);
        return mc;
    }
    Dictionary<Material, Material> Instances = new Dictionary<Material, Material>();
    public void Setup(GameObject baseObj, int renderQueue = -1) {
        RenderQueue = renderQueue;
        List<MaterialLink> Links = new List<MaterialLink>();
        foreach (SkinnedMeshRenderer smr in baseObj.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
            Links.Add(new MaterialLink(smr, Get(smr.sharedMaterial)));
        }
        foreach (MeshRenderer mr in baseObj.GetComponentsInChildren<MeshRenderer>(true)) {
            Links.Add(new MaterialLink(mr, Get(mr.sharedMaterial)));
        }
        links = Links.ToArray();
    }

    /// <summary>
    /// A copy takes the queue that is current when it is made; a later Setup with a different queue
    /// reuses cached copies unchanged. Copies that use the Custom/Player shader are switched to
    /// Custom/PlayerUI.
    /// </summary>
    Material Get(Material Base) {
        if(!Instances.ContainsKey(Base)) {
            Material mat = new Material(Base);
            mat.renderQueue = RenderQueue;
            if(mat.shader.name=="Custom/Player")
                mat.shader = Shader.Find("Custom/PlayerUI");
            Instances.Add(Base, mat);
        }
        return Instances[Base];
    }
    /// <summary>
    /// Destroys every cached copy, including those made for swapped materials; outside play mode
    /// DestroyImmediate is used instead of Destroy.
    /// </summary>
    public void OnDestroy() {
        foreach(KeyValuePair<Material, Material> kp in Instances) {
            if(Application.isPlaying)
                Destroy(kp.Value);
            else DestroyImmediate(kp.Value);
        }
    }
    public void SetMaterial(Material mat) {
        for (int i = 0; i < links.Length; i++) {
            // With a render queue the renderer gets this controller's one copy of the material, so
            // the queue is set on that copy rather than the shared one, and no swap clones again.
            links[i].SetMaterial(RenderQueue != -1 && mat != null ? Get(mat) : mat);
            if ((RenderQueue != -1) && (links[i].renderer.sharedMaterial != null)) {
                links[i].renderer.sharedMaterial.renderQueue = RenderQueue;
            }
        }
    }

    public void RevertMaterial() {
        for (int i = 0; i < links.Length; i++) {
            links[i].RevertMaterial();
            // The reverted material is this controller's own copy, which EnableKeyword reaches.
            if ((RenderQueue != -1) && (links[i].renderer.sharedMaterial != null)) {
                links[i].renderer.sharedMaterial.renderQueue = RenderQueue;
            }
        }
    }
	/// <summary>
	/// Reaches only the materials held in Instances, so a material assigned directly while the
	/// queue is -1 is not changed.
	/// </summary>
	public void EnableKeyword(string keyword) {
		foreach(var kp in Instances)
			kp.Value.EnableKeyword(keyword);
	}
}

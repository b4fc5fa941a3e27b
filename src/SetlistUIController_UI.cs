/*
 * Builds the GameObjects behind the setlist visuals. UIQuadMesh makes a child object holding its
 * own single-colour quad from ProceduralMeshController and can recolour it. SetlistBlockUI puts a
 * normal quad, a highlighted quad and title and description TextMeshPro objects under one parent.
 * SetlistConfirmUI creates a row of coloured text meshes. None of these constructors set the final
 * layout, so callers position the objects afterwards.
 */
using UnityEngine;
using TMPro;

public class UIQuadMesh
{
    //----------------------------------------------------------------------
    // Main Variables
    //----------------------------------------------------------------------
    public Transform transform;
    public MeshRenderer renderer;
    public MeshFilter filter;

    //----------------------------------------------------------------------
    // Mesh Helper
    //----------------------------------------------------------------------
    public Mesh mesh;
    /// <summary>
    /// Reused buffer for the four vertex colours, so SetColor does not allocate a new list on each
    /// call.
    /// </summary>
    private System.Collections.Generic.List<Color32> colors;

    public UIQuadMesh(Transform ParentTransform, Color32 Color, Material Material)
    {
        var meshObject = new GameObject("Mesh");

        transform = meshObject.transform;
        // SetParent keeps the world pose of the new object, which starts at the world origin.
        // Callers therefore set local position, rotation and scale afterwards.
        transform.SetParent(ParentTransform);

        // Each instance gets its own Mesh, so recolouring one quad leaves the others unchanged.
        // Assigning sharedMesh uses that mesh as it is rather than an instance copy.
        mesh = ProceduralMeshController.CreateQuadWithColor(Color);
        filter = meshObject.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;

        renderer = meshObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = Material;

        colors = new System.Collections.Generic.List<Color32>(4);
    }

    /// <summary>
    /// Writes the same colour to all four vertices. The count matches the four-vertex quad from
    /// CreateQuadWithColor.
    /// </summary>
    public void SetColor(Color32 Color)
    {
        colors.Clear();

        for (int i = 0; i < 4; i++)
        {
            colors.Add(Color);
        }

        mesh.SetColors(colors);
    }

    ~UIQuadMesh()
    {
        Object.Destroy(mesh);
    }
}

public class SetlistBlockUI
{
    //--------------------------------------------------------------------------
    // Mesh-related objects
    //--------------------------------------------------------------------------
    public UIQuadMesh backgroundMesh;

    public UIQuadMesh selectedMesh;

    //--------------------------------------------------------------------------
    // Text Mesh-related objects
    //--------------------------------------------------------------------------
    public RectTransform titleTextMeshTransform;
    public RectTransform descriptionTextMeshTransform;

    public TextMeshPro titleTextMesh;
    public TextMeshPro descriptionTextMesh;

    /// <summary>
    /// Both quads are created on top of each other with different colours, and the caller shows one
    /// by toggling renderers. The text objects hang directly from ParentTransform, not from the
    /// quads.
    /// </summary>
    public SetlistBlockUI(Transform ParentTransform, Color32 BackgroundColor, Color32 SelectedColor, Material Material)
    {
        //----------------------------------------------------------------------
        // Meshes
        //----------------------------------------------------------------------
        backgroundMesh = new UIQuadMesh(ParentTransform, BackgroundColor, Material);

        selectedMesh = new UIQuadMesh(ParentTransform, SelectedColor, Material);

        //----------------------------------------------------------------------
        // Mesh Text Setup
        //----------------------------------------------------------------------
        GameObject textMeshGameObject = new GameObject("Title Text Mesh");
        titleTextMesh = textMeshGameObject.AddComponent<TextMeshPro>();
        titleTextMeshTransform = titleTextMesh.rectTransform;
        titleTextMeshTransform.SetParent(ParentTransform);

        GameObject descriptionMeshGameObject = new GameObject("Description Text Mesh");
        descriptionTextMesh = descriptionMeshGameObject.AddComponent<TextMeshPro>();
        descriptionTextMeshTransform = descriptionTextMesh.rectTransform;
        descriptionTextMeshTransform.SetParent(ParentTransform);
    }
}

public class SetlistConfirmUI
{
    public readonly RectTransform[] textMeshTransforms;
    public readonly TextMeshPro[] textMeshes;

    /// <summary>
    /// Creates Count text meshes spaced 2 units apart on local x. For example, Count 3 places them
    /// at x = 0, 2 and 4.
    /// </summary>
    public SetlistConfirmUI(Transform ParentTransform, Color32 Color, int Count)
    {
        textMeshTransforms = new RectTransform[Count];
        textMeshes = new TextMeshPro[Count];

        for (int i = 0; i < Count; i++)
        {
            GameObject textMeshGameObject = new GameObject("Confirm Text Mesh");
            textMeshes[i] = textMeshGameObject.AddComponent<TextMeshPro>();
            textMeshes[i].color = Color;
            textMeshTransforms[i] = textMeshes[i].rectTransform;
            textMeshTransforms[i].SetParent(ParentTransform);
            textMeshTransforms[i].localPosition = new Vector3(2 * i, 0, 0);
        }
    }
}

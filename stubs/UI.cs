// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): canvases, images and text as
// plain data. Nothing is drawn; the host reads what would be seen from these values.
using System.Linq;
using UnityEngine;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public float fillAmount { get; set; } = 1f;
    }
}

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags
    {
        Colors32 = 0x10,
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = string.Empty;
        public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

        /// <summary>
        /// Lays the text out again: one character entry per character, visible unless blank, each
        /// visible one a quad of four vertices in the text's colour.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            string t = text ?? string.Empty;
            var info = new TMP_TextInfo { characterCount = t.Length, characterInfo = new TMP_CharacterInfo[t.Length] };
            int vertex = 0;
            for (int i = 0; i < t.Length; i++)
            {
                bool visible = !char.IsWhiteSpace(t[i]);
                info.characterInfo[i] = new TMP_CharacterInfo { isVisible = visible, vertexIndex = vertex };
                if (visible) vertex += 4;
            }
            info.meshInfo[0].colors32 = Enumerable.Repeat((Color32)color, vertex).ToArray();
            textInfo = info;
        }

        /// <summary>Would upload the edited vertex data to the mesh; here the data is the mesh.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }
}

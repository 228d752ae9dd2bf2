/*
 * Editor-time generator: ticking m_Fire in the Inspector makes OnValidate copy the template Text
 * objects once per credit entry, taken either from Data elements of an XML asset or from lines of
 * plain text, and lay them out in rows. m_Fire is cleared only when a text asset and at least one
 * template are set.
 */
namespace Echoes
{
    using System.Xml.Linq;

    using UnityEngine;
    using UnityEngine.UI;

    using System;
    using System.Linq;

    public class GenerateCreditsObjects : MonoBehaviour
    {
        [SerializeField]
        private Text[] m_BaseObjects = new Text[0];

        [SerializeField]
        private float m_YOffset;

        [SerializeField]
        private TextAsset m_Text;

        [SerializeField]
        private bool m_Fire;

        [SerializeField]
        private bool m_DataIsXML;

        void OnValidate()
        {
            if (m_Fire)
            {
                if (m_Text && m_BaseObjects.Length > 0)
                {
                    if(m_DataIsXML)
                    {
                        m_Fire = false;
                        int j = 0;
                        // Takes Data elements at any depth of the parsed text.
                        var datas = from data in XElement.Parse(m_Text.text).Descendants() where data.Name == "Data" select data;
                        foreach (XElement data in datas)
                        {
                            // Entries cycle through the templates and each full cycle drops a row:
                            // with two templates and m_YOffset -30, entry 5 uses template 1 and is
                            // placed (5 - 1) / 2 = 2 rows, or -60, from that template.
                            Text baseObject = m_BaseObjects[j % m_BaseObjects.Length];
                            Text newText = Instantiate(baseObject);
                            // The copy joins the template's parent, then its scale and local
                            // position are set from the template.
                            newText.transform.SetParent(baseObject.transform.parent, true);
                            newText.transform.localScale = baseObject.transform.localScale;
                            Vector3 newPosition = baseObject.transform.localPosition;
                            newPosition.y += m_YOffset * (j - j % m_BaseObjects.Length) / m_BaseObjects.Length;
                            newText.transform.localPosition = newPosition;

                            newText.text = data.Value;
                            newText.name = data.Value;
                            j++;
                        }
                    }

                    else {
                        m_Fire = false;


                        // Only the ends of the whole text are trimmed, so blank lines inside still
                        // make empty Text objects.
                        string[] lines = m_Text.text.Trim().Split('\n');
                        for (int i = 0; i < lines.Length; i++)
                        {
                            Text baseObject = m_BaseObjects[i % m_BaseObjects.Length];
                            Text newText = Instantiate(baseObject);
                            newText.transform.SetParent(baseObject.transform.parent, true);
                            newText.transform.localScale = baseObject.transform.localScale;
                            Vector3 newPosition = baseObject.transform.localPosition;
                            newPosition.y += m_YOffset * (i - i % m_BaseObjects.Length) / m_BaseObjects.Length;
                            newText.transform.localPosition = newPosition;

                            newText.text = lines[i];
                            newText.name = lines[i];
                        }
                    }
                }
            }
        }
    }
}

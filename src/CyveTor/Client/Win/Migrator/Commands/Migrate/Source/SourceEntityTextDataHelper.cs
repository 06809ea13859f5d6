/*
 * Extracts related-activity references from an activity's XML text data and rewrites each old
 * activity id to its new id through the supplied map. The method is a lazy iterator: parsing and
 * filtering happen only as the caller enumerates, so XML errors surface then, not at the call.
 * Empty text yields nothing.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.TextDataMappings;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class SourceEntityTextDataHelper
    {
        public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
        {
            if (textData.HasText() && textData[0] == 65279)
                textData = textData.Substring(1);

            var textDataRoot = textData.HasText() ? XDocument.Parse(textData).Root : null;
            if (textDataRoot == null)
                yield break;

            using (var textDataEnumerator = textDataRoot.Elements().GetEnumerator())
            {
                while (textDataEnumerator.MoveNext())
                {
                    var toumKeyValuePairXElement = textDataEnumerator.Current;

                    if (toumKeyValuePairXElement == null)
                        continue;

                    if (toumKeyValuePairXElement.Name.LocalName != ToumConstants.KEY_VALUE_PAIR_ELEMENT_NAME)
                        continue;

                    // Only pairs whose key element holds the related-activity key pass; every
                    // other pair is skipped.
                    if (toumKeyValuePairXElement.Element(ToumConstants.KEY_BASE64_ELEMENT_NAME).Value != ToumConstants.KEY_BASE64_RELATED_ACTIVITY_ID)
                        continue;

                    int originalActivityId;

                    // For example, a value of "12" with the map {12 → 57} yields (that key, 57); a
                    // non-numeric value or an id missing from the map yields nothing.
                    if (!toumKeyValuePairXElement.Element(ToumConstants.VALUE_BASE64_ELEMENT_NAME).Value.TryParseInt32(out originalActivityId))
                        continue;

                    if (relatedActivityIdMap.ContainsKey(originalActivityId) == false)
                        continue;

                    yield return new KeyValuePair<string, object>(toumKeyValuePairXElement.Element(ToumConstants.KEY_BASE64_ELEMENT_NAME).Value, relatedActivityIdMap[originalActivityId]);
                }
            }
        }
    }
}

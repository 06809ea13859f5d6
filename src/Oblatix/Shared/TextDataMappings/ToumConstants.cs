namespace Oblatix.ManicTime.Shared.TextDataMappings
{
    /// <summary>
    /// Element names of the key/value pairs stored in an entity's text data.
    /// </summary>
    public static class ToumConstants
    {
        public const string KEY_VALUE_PAIR_ELEMENT_NAME = "KeyValuePair";
        public const string KEY_BASE64_ELEMENT_NAME = "Key";
        public const string KEY_BASE64_RELATED_ACTIVITY_ID = "RelatedActivityId";
        public const string VALUE_BASE64_ELEMENT_NAME = "Value";
    }
}

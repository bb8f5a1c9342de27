namespace DravaNo
{
    /// <summary>
    /// How the file name and presentation id tags of a presentation compare with the Filename and
    /// PresentationID of a publish.xml.
    /// </summary>
    enum TagMatcher
    {
        DOES_NOT_EXIST,
        FILENAME_AND_PRESENTATIONID_MATCH,
        FILENAME_ONLY_MATCHES,
        EXISTS_BUT_NO_MATCH,
        CANNOT_COMPARE_FILE_CORRUPT
    }
}

namespace DravaNo
{
    /// <summary>
    /// What CustomTransferFolderData does with the source folder.
    /// </summary>
    enum TransferMode
    {
        DELETE,
        MOVE,
        COPY
    }
}

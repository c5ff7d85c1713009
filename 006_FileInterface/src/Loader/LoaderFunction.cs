namespace FileInterface.Loader
{
    /// <summary>
    /// Represents a delegate function used when mapping an element name to a LoaderFunction with LoaderHandles
    /// </summary>
    /// <param name="Reader">The TagReaderDataTypes instance to pass to the LoaderFunction</param>
    /// <param name="parameters">A collection of parameters to pass to the LoaderFunction</param>
    public delegate object LoaderFunction(TagReaderDataTypes Reader, object[] parameters);
}

/*
 * Delegate type for a function that builds an Object from a TagReaderDataTypes reader.
 */
using System;
using FileInterface;

namespace MessageEditor_WPF.Saving
{
    public delegate Object LoadTagReaderObject(TagReaderDataTypes Reader);
}

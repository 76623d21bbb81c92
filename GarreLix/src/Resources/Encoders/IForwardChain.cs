/*
 * Declares enums for the direction and data type of a transformation, and the transformer
 * contract. A transformer takes an IKeyInfo key with string or byte input, writes string or byte
 * output through an out parameter, and returns a bool. IForwardChain is itself a transformer that
 * also exposes a direction, an inner transformer and a list of data records.
 */
using System.Collections.Generic;
using System.Text;
using GarreLix.Code.Globalization;
using GarreLix.Resources.Encoders;

namespace GarreLix.Resources.Encoders
{
	public enum ResDataDirection
	{
        Encoding,
        Decoding,
        Noop
    };
	public enum ResIODataType
	{
		Text =0,
		Binary,
		NA
	};
    public interface IForwardChain : IResTransformer
    {
        List<DataRecord> DataSequence
        {get;}
        ResDataDirection Direction
        {get;}
        IResTransformer Transformer
        { get;}
    }
    public interface IResTransformer
    {
        string ID
        {
            get;
        }
        bool TraceOn
        {get;set;}
        DataRecord Result
        {get;}
        ResIODataType InType
        { get;}
        ResIODataType OutType
        { get;}
        /// <summary>
        /// The eight overloads cover every pairing of string or byte-array input with string or
        /// byte-array output, four for encoding and four for decoding.
        /// </summary>
        bool Encode(IKeyInfo key, string text, out string encoded);
        bool Encode(IKeyInfo key, string text, out byte[] encoded);
        bool Encode(IKeyInfo key, byte[] data, out string encoded);
        bool Encode(IKeyInfo key, byte[] data, out byte[] encoded);
        bool Decode(IKeyInfo key, string encoded, out string text);
        bool Decode(IKeyInfo key, byte[] encoded, out string text);
        bool Decode(IKeyInfo key, string encoded, out byte[] data);
        bool Decode(IKeyInfo key, byte[] encoded, out byte[] data);
    }
}

using System.Runtime.CompilerServices;

// The tests build access-token and peer trees from the internal DirItem, TokenItem, PeerStore and PeerItem.
[assembly: InternalsVisibleTo("GarreLix.Tests")]

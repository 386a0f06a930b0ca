// Stand-in for HybridCLR's RuntimeApi: .NET needs no AOT metadata, so this only checks that the
// bytes are a .NET image.
using System;
using System.Collections.Immutable;
using System.Reflection.PortableExecutable;

namespace HybridCLR
{
    public enum HomologousImageMode { Consistent, SuperSet }

    public enum LoadImageErrorCode { OK = 0, BAD_IMAGE = 1 }

    public static class RuntimeApi
    {
        public static LoadImageErrorCode LoadMetadataForAOTAssembly(byte[] dllBytes, HomologousImageMode mode)
        {
            try
            {
                using var reader = new PEReader(ImmutableArray.Create(dllBytes));
                return reader.HasMetadata ? LoadImageErrorCode.OK : LoadImageErrorCode.BAD_IMAGE;
            }
            catch (BadImageFormatException)
            {
                return LoadImageErrorCode.BAD_IMAGE;
            }
        }
    }
}

/*
 * Declares a frame-type enum, a struct pairing a frame type with id strings, and an enum of
 * tag-update choices.
 */
using System;

namespace Talritix.Common.Basic.ID3;

public enum FrameType : int
{
    Undefined,
    EncText,
    EncLangText,
    EncDescText,
    EncLangDescText,
    Url,
    EncDescUrl
}

 struct TypeLookup
{
    public FrameType Type;
    public string[] Ids;
}


public enum ID3UpdateTags : int
{
    None,
    V1Only,
    V2Only,
    V2andV1,
    Preserve
}

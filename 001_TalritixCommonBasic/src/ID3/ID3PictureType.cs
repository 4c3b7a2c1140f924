/*
 * Picture type codes from the ID3v2 attached-picture frame, stored as one byte; that standard
 * fixes the numeric values, so members must keep them.
 */
namespace Talritix.Common.Basic.ID3
{
    public enum ID3PictureType : byte
    {
        Other = 0,
        Icon_PNG_32x32 = 1,
        Other_File_Icon = 2,
        Cover_Front = 3,
        Cover_Back = 4,
        Leaflet_Page = 5,
        Media = 6,
        Lead_Artist = 7,
        Artist = 8,
        Conductor = 9,
        Band_Orchestra = 10,
        Composer = 11,
        Lyricist = 12,
        Recording_Location = 13,
        During_Recording = 14,
        During_Performance = 15,
        Movie_Capture = 16,
        Fish = 17,
        Illustration = 18,
        Band_Logotype = 19,
        Publisher_Logotype = 20
    }
}

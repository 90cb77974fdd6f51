/*
 * Banner and native ad positions, each using a distinct single bit, so a horizontal and a vertical
 * member can be OR-ed together without overlap. Only the native enum has a zero None value.
 */
namespace Yodo1.MAS
{
    public enum Yodo1U3dBannerAdPosition
    {
        BannerLeft = 0x0001,
        BannerHorizontalCenter = 0x0002,
        BannerRight = 0x0004,
        BannerTop = 0x0008,
        BannerVerticalCenter = 0x0010,
        BannerBottom = 0x0020
    }

    public enum Yodo1U3dNativeAdPosition
    {
        NativeNone = 0,
        NativeLeft = 0x0001,
        NativeHorizontalCenter = 0x0002,
        NativeRight = 0x0004,
        NativeTop = 0x0008,
        NativeVerticalCenter = 0x0010,
        NativeBottom = 0x0020
    }
}

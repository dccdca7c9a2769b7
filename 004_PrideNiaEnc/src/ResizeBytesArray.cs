/*
 * Copies bytes into a new zero-filled array of newSize. Longer input is cut off and shorter input
 * is padded with zeros, so 3 bytes resized to 5 end in two zeros.
 */
namespace PrideNiaEnc
{
    public partial class EncrptDecrpt
    {
        /// <summary>
        /// 指定した長さの配列を作り、元の配列の内容をその長さまで詰めて返す
        /// </summary>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            byte[] newBytes = new byte[newSize];
            System.Array.Copy(bytes, newBytes, System.Math.Min(bytes.Length, newSize));
            return newBytes;
        }
    }
}

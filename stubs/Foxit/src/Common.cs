// Stand-in for the Foxit PDF SDK (foxit.common): replacement of the members this project calls; not the vendor's code.
// The licence call always refuses: Library.Initialize returns e_ErrInvalidLicense whatever serial number and key it gets.
namespace foxit.common
{
    public enum ErrorCode
    {
        e_ErrSuccess = 0,
        e_ErrFile,
        e_ErrFormat,
        e_ErrInvalidLicense
    }

    public enum Rotation
    {
        e_Rotation0 = 0,
        e_Rotation90,
        e_Rotation180,
        e_Rotation270
    }

    public static class Library
    {
        /// <summary>Always refuses: no serial number or key is accepted.</summary>
        public static ErrorCode Initialize(string sn, string key) => ErrorCode.e_ErrInvalidLicense;

        /// <summary>Initialize never succeeds, so there is nothing to release.</summary>
        public static void Release()
        {
        }
    }

    /// <summary>A font by family name; it is drawn with a matching system TrueType font (see FontFiles).</summary>
    public class Font : IDisposable
    {
        public enum Charset
        {
            e_CharsetANSI = 0
        }

        public Font(string name, int styles, Charset charset, int weight)
        {
            Name = name;
        }

        internal string Name { get; }

        public void Dispose()
        {
        }
    }
}

namespace foxit.common.fxcrt
{
    /// <summary>Supplies the bytes of a document to PDFDoc.</summary>
    public abstract class FileReaderCallback : IDisposable
    {
        public abstract long GetSize();

        public abstract bool ReadBlock(IntPtr buffer, long offset, uint size);

        public abstract void Release();

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>A 2D transformation [a b c d e f] mapping (x, y) to (a·x + c·y + e, b·x + d·y + f).</summary>
    public class Matrix2D
    {
        public Matrix2D(float a, float b, float c, float d, float e, float f)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        public float a { get; set; }
        public float b { get; set; }
        public float c { get; set; }
        public float d { get; set; }
        public float e { get; set; }
        public float f { get; set; }
    }
}

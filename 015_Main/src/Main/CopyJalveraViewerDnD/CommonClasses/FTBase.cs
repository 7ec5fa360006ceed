using System.IO.Compression;
using System.Security.Cryptography;
using System.Drawing.Imaging;

namespace ZalleRix.CommonClasses
{
    public class FTBase
    {
        protected string m_strSource_parent_path;
        protected string m_strDest_parent_path;
        protected ft_type m_nCommandType;    

        public FTBase()
        {

        }
    }
}

// Stand-in for the NPinyin library (pinyin of Chinese characters), not served by the package registry here.
using System.Collections.Generic;
using System.Text;

namespace NPinyin
{
    /// <summary>Converts the Chinese characters of a string to toneless lower-case pinyin.</summary>
    public static class Pinyin
    {
        // First GB2312 code of each syllable among the first-level hanzi (0xB0A1-0xD7F9),
        // which GB2312 orders by pinyin: 4 hex digits, then the syllable ("v" stands for u-umlaut).
        // Generated from pinyin-pro readings; one reading per character, as in GB2312's order.
        private const string Table =
            "B0A1aB0A3aiB0B0anB0B9angB0BCaoB0C5baB0D7baiB0DFbanB0EEbangB0FAbaoB1ADbeiB1BCbenB1C0bengB1C6biB1D" +
            "EbianB1EAbiaoB1EEbieB1F2binB1F8bingB2A3boB2B6buB2C1caB2C2caiB2CDcanB2D4cangB2D9caoB2DEceB2E3ceng" +
            "B2E5chaB2F0chaiB2F3chanB2FDchangB3ACchaoB3B5cheB3BBchenB3C5chengB3D4chiB3E4chongB3E9chouB3F5chuB" +
            "4A7chuaiB4A8chuanB4AFchuangB4B5chuiB4BAchunB4C1chuoB4C3ciB4CFcongB4D5couB4D6cuB4DAcuanB4DDcuiB4E" +
            "5cunB4E8cuoB4EEdaB4F3daiB5A2danB5B1dangB5B6daoB5C2deB5C5dengB5CCdiB5DFdianB5EFdiaoB5F8dieB6A1din" +
            "gB6AAdiuB6ABdongB6B5douB6BCduB6CBduanB6D1duiB6D5dunB6DEduoB6EAeB6F7enB6F8erB7A2faB7AAfanB7BBfang" +
            "B7C6feiB7D2fenB7E1fengB7F0foB7F1fouB7F2fuB8C1gaB8C3gaiB8C9ganB8D4gangB8DDgaoB8E7geB8F8geiB8F9gen" +
            "B8FBgengB9A4gongB9B3gouB9BCguB9CEguaB9D4guaiB9D7guanB9E2guangB9E5guiB9F5gunB9F8guoB9FEhaBAA1haiB" +
            "AA8hanBABBhangBABEhaoBAC7heBAD9heiBADBhenBADFhengBAE4hongBAEDhouBAF4huBBA8huaBBB1huaiBBB6huanBBC" +
            "4huangBBD2huiBBE7hunBBEDhuoBBF7jiBCCEjiaBCDFjianBDA9jiangBDB6jiaoBDD2jieBDEDjinBEA2jingBEBCjiong" +
            "BEBEjiuBECFjuBEE8juanBEEFjueBEF9junBFA6kaBFAAkaiBFAFkanBFB5kangBFBCkaoBFC0keBFCFkenBFD3kengBFD5k" +
            "ongBFD9kouBFDDkuBFE4kuaBFE9kuaiBFEDkuanBFEFkuangBFF7kuiC0A4kunC0A8kuoC0AClaC0B3laiC0B6lanC0C5lan" +
            "gC0CClaoC0D5leC0D7leiC0E2lengC0E5liC1A9liaC1AAlianC1B8liangC1C3liaoC1D0lieC1D5linC1E1lingC1EFliu" +
            "C1FAlongC2A5louC2ABluC2BFlvC2CDluanC2D3lveC2D5lunC2DCluoC2E8maC2F1maiC2F7manC3A2mangC3A8maoC3B4m" +
            "eC3B5meiC3C5menC3C8mengC3D0miC3DEmianC3E7miaoC3EFmieC3F1minC3F7mingC3FDmiuC3FEmoC4B1mouC4B4muC4C" +
            "3naC4CAnaiC4CFnanC4D2nangC4D3naoC4D8neC4D9neiC4DBnenC4DCnengC4DDniC4E8nianC4EFniangC4F1niaoC4F3n" +
            "ieC4FAninC4FBningC5A3niuC5A7nongC5ABnuC5AEnvC5AFnuanC5B0nveC5B2nuoC5B6oC5B7ouC5BEpaC5C4paiC5CApa" +
            "nC5D2pangC5D7paoC5DEpeiC5E7penC5E9pengC5F7piC6AApianC6AEpiaoC6B2pieC6B4pinC6B9pingC6C2poC6CApouC" +
            "6CBpuC6DAqiC6FEqiaC7A3qianC7B9qiangC7C1qiaoC7D0qieC7D5qinC7E0qingC7EDqiongC7EFqiuC7F7quC8A6quanC" +
            "8B1queC8B9qunC8BBranC8BFrangC8C4raoC8C7reC8C9renC8D3rengC8D5riC8D6rongC8E0rouC8E3ruC8EDruanC8EFr" +
            "uiC8F2runC8F4ruoC8F6saC8F9saiC8FDsanC9A3sangC9A6saoC9AAseC9ADsenC9AEsengC9AFshaC9B8shaiC9BAshanC" +
            "9CAshangC9D2shaoC9DDsheC9E9shenC9F9shengCAA6shiCAD5shouCADFshuCBA2shuaCBA4shuaiCBA8shuanCBAAshua" +
            "ngCBADshuiCBB1shunCBB5shuoCBB9siCBC9songCBD1souCBD5suCBE1suanCBE4suiCBEFsunCBF2suoCBFAtaCCA5taiC" +
            "CAEtanCCC0tangCCCDtaoCCD8teCCD9tengCCDDtiCCECtianCCF4tiaoCCF9tieCCFCtingCDA8tongCDB5touCDB9tuCDC" +
            "4tuanCDC6tuiCDCCtunCDCFtuoCDDAwaCDE1waiCDE3wanCDF4wangCDFEweiCEC1wenCECBwengCECEwoCED7wuCEF4xiCF" +
            "B9xiaCFC6xianCFE0xiangCFF4xiaoD0A8xieD0BDxinD0C7xingD0D6xiongD0DDxiuD0E6xuD0F9xuanD1A5xueD1ABxun" +
            "D1B9yaD1C9yanD1EAyangD1FByaoD2ACyeD2BByiD2F0yinD3A2yingD3B4yoD3B5yongD3C4youD3D8yuD4A7yuanD4BByu" +
            "eD4C5yunD4D1zaD4D4zaiD4DBzanD4DFzangD4E2zaoD4F0zeD4F4zeiD4F5zenD4F6zengD4FAzhaD5AAzhaiD5B0zhanD5" +
            "C1zhangD5D0zhaoD5DAzheD5E4zhenD5F4zhengD6A5zhiD6D0zhongD6DBzhouD6E9zhuD7A5zhuaD7A7zhuaiD7A8zhuan" +
            "D7AEzhuangD7B5zhuiD7BBzhunD7BDzhuoD7C8ziD7D7zongD7DEzouD7E2zuD7EAzuanD7ECzuiD7F0zunD7F2zuo";

        private static readonly int[] Codes;
        private static readonly string[] Syllables;
        private static readonly Encoding Gb2312;

        static Pinyin()
        {
            var codes = new List<int>();
            var syllables = new List<string>();
            for (int p = 0; p < Table.Length;)
            {
                codes.Add(System.Convert.ToInt32(Table.Substring(p, 4), 16));
                int start = p += 4;
                while (p < Table.Length && Table[p] >= 'a' && Table[p] <= 'z') p++;
                syllables.Add(Table.Substring(start, p - start));
            }
            Codes = codes.ToArray();
            Syllables = syllables.ToArray();
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Gb2312 = Encoding.GetEncoding("GB2312");
        }

        /// <summary>
        /// Returns <paramref name="str"/> with each first-level GB2312 hanzi replaced by its pinyin
        /// (lower case, no tone, syllables joined: "张三" gives "zhangsan"); every other character is kept.
        /// </summary>
        /// <param name="encoding">The input's encoding in the original API. .NET strings are already
        /// Unicode, so it is accepted and ignored.</param>
        public static string GetPinyin(string str, Encoding encoding)
        {
            if (string.IsNullOrEmpty(str)) return str;
            var sb = new StringBuilder(str.Length * 3);
            var chars = new char[1];
            foreach (char ch in str)
            {
                string syllable = null;
                if (ch >= 0x4E00 && ch <= 0x9FFF)
                {
                    chars[0] = ch;
                    byte[] b = Gb2312.GetBytes(chars);
                    if (b.Length == 2)
                    {
                        int code = (b[0] << 8) | b[1];
                        if (code >= 0xB0A1 && code <= 0xD7F9)
                        {
                            int i = System.Array.BinarySearch(Codes, code);
                            syllable = Syllables[i >= 0 ? i : ~i - 1];
                        }
                    }
                }
                if (syllable != null) sb.Append(syllable); else sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}

// Stand-in for the obfuscator's string table that LoginForm reads its texts from. It decodes
// nothing: each key gives a placeholder made from the key itself.
namespace StringDecoder
{
    public static class x58bXxpOWaDUFH5FRKH
    {
        public static string mk2pcqVlXu(int key)
        {
            return "#" + key;
        }
    }
}

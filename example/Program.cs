namespace MobileFPS.Example
{
    public static class Program
    {
        public static void Main() { }
    }
}

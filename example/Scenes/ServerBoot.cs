// The host's part: placeholder until this start is built.
namespace Example
{
    public static class ServerBoot
    {
        public static void Build()
        {
        }
    }
}

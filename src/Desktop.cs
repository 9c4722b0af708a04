namespace Mosaik.API
{
    public static partial class Desktop
    {

    }
}

/*
 * Declares Vol as an empty class with no fields or methods.
 */
namespace MiniWERServer
{
    class Vol
    {


    }
}

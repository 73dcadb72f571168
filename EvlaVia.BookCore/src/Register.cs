/*
 * Holds a process-wide byte array ID in a static field.
 */
namespace EvlaVia.BookCore
{
       public static class Register
        {
               public static byte[] ID;
        }
}

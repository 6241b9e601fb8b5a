/*
 * Defines a class with no state, only an empty parameterless constructor.
 */
namespace MivoNo.UserControls.WPF.Print.Classes
{
    class OSLayer
    {
        public OSLayer()
        {
        }


    }
}

/*
 * Contract for objects that drop and restore their content, and save and rebuild state from data.
 */
using System.Windows;

namespace IXVEVO.Visuals
{
    public interface IVirtualizable
    {
        bool IsVirtualized();

        void Virtualize();
        void UnVirtualize();
       
        object GenerateData();

        void InitializeFromData(object data);
    }
}

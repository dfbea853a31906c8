/*
 * Declares an empty Program class with only a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valdevel.NorReports
{
    public class Program
    {
        public Program()
        {

        }
    }
}

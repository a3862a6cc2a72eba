using System.Windows.Controls;

//This is a class which will have the added column title as a tag
namespace PropertiesManager
{
    /// <summary>
    /// A text box that carries the title of the column it was added for.
    /// </summary>
    class PropManagerTextBox : TextBox
    {
        public string colTitle;
    }
}

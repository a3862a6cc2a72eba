/*
 * Holds one visibility rule as plain data: a control name, an item label, a dependent control name
 * and a checked flag, each with a getter and a setter that apply no checks.
 */
namespace PropertiesManager
{
    class VisibilityItem
    {
        private string controlName;
        private string itemLabel;
        private string dependantControlName;
        /// <summary>
        /// New items start checked until setChecked changes it.
        /// </summary>
        private bool itemChecked = true;
        
        public VisibilityItem()
        {

        }

        public string getControlName()
        {
            return controlName;
        }

        public void setControlName(string name)
        {
            controlName = name;
        }

        public string getItemLabel()
        {
            return itemLabel;
        }

        public void setItemLabel(string label)
        {
            itemLabel = label;
        }

        public string getDependantControlName()
        {
            return dependantControlName;
        }

        public void setDependantControlName(string name)
        {
            dependantControlName = name;
        }

        public bool isChecked()
        {
            return itemChecked;
        }

        public void setChecked(bool check)
        {
            itemChecked = check;
        }
    }
}

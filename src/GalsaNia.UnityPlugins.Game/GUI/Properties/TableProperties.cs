/*
 * Copies the column, row and padding settings between this properties object and its target Table.
 * OnPush writes them to the table and OnPull reads them back, each after the base container
 * properties.
 */
namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class TableProperties : ContainerProperties
    {
        public int Colums = 2;
        public int Rows = 4;
        public int Padding = 2;

        public Table Table
        {
            // Null when the target is not a Table, and OnPush and OnPull then throw.
            get { return this.Target as Table; }
        }

        protected override void OnPush()
        {
            base.OnPush();

            this.Table.Colums = this.Colums;
            this.Table.Rows = this.Rows;
            this.Table.Padding = this.Padding;
        }

        protected override void OnPull()
        {
            base.OnPull();

            this.Colums = this.Table.Colums;
            this.Rows = this.Table.Rows;
            this.Padding = this.Table.Padding;
        }
    }
}

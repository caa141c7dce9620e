using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydaTia.Controls
{
    /// <summary>
    /// An item of the account menu; a click raises ImageBtnClick.
    /// </summary>
    public partial class imageBtnItem : UserControl
    {
        public event Action ImageBtnClick;

        public imageBtnItem()
        {
            InitializeComponent();
        }

        private void itemBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var handler = ImageBtnClick;
            if (handler != null)
            {
                handler();
            }
        }
    }
}

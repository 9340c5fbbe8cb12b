using SystemUtilities.Interfaces;
using SystemUtilities.Models;

namespace SystemUtilities.ViewModels
{
    /// <summary>
    /// Base of every page's view model: change notification and byte formatting come from BaseModel.
    /// </summary>
    public class BaseViewModel : BaseModel, IViewModel
    {
        #region attributes
        private string name;
        private string image;
        private string tag;
        private string description;
        #endregion

        #region public
        /// <summary>
        /// The page's name, which the main window lists.
        /// </summary>
        public string Name
        {
            get => name;
            set => name = value;
        }
        public string Image
        {
            get => image;
            set => image = value;
        }
        public string Tag
        {
            get => tag;
            set => tag = value;
        }
        public string Description
        {
            get => description;
            set => description = value;
        }
        #endregion

        #region methods
        /// <summary>
        /// Keeps the four values that each page passes, as they are given.
        /// </summary>
        public void SetViewModelProperties(string name, string image, string tag, string description)
        {
            Name = name;
            Image = image;
            Tag = tag;
            Description = description;
        }
        #endregion
    }
}

// Stand-in for the host's view-model base and commands: IValvariaViewModel, VALVARIABasicViewModel, IValvariaScreenRestore, VALVARIAViewModelCommand, VALVARIACommandGeneralResult, VALVARIACommandComplexResult.
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Unity;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaViewModel
    {
        IValvariaViewModel Parent { get; }

        string SID { get; }

        void RunCommand(string commandname, object args);
    }

    public interface IValvariaScreenRestore
    {
        string SID { get; }

        void Restore(string[] sid);
    }

    public class VALVARIABasicViewModel : IValvariaViewModel, INotifyPropertyChanged
    {
        protected IUnityContainer _container;

        private bool isDirty;

        private object dataObject;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Type { get; set; }

        public IUnityContainer UnityContainer
        {
            get { return _container; }
            set { _container = value; }
        }

        public IValvariaViewModel Parent { get; set; }

        public bool IsDirty
        {
            get
            {
                return isDirty;
            }

            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    RaisePropertyChanged("IsDirty");
                }
            }
        }

        public virtual string SID
        {
            get { return string.Empty; }
        }

        public static string MakeLegalPaneName(string name)
        {
            StringBuilder legal = new StringBuilder();
            foreach (char c in name ?? string.Empty)
            {
                legal.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }

            if (legal.Length == 0 || char.IsDigit(legal[0]))
            {
                legal.Insert(0, '_');
            }

            return legal.ToString();
        }

        public void SetDataObject(object dataObject)
        {
            this.dataObject = dataObject;
        }

        public void RunCommand(string commandname)
        {
            RunCommand(commandname, null);
        }

        public virtual void RunCommand(string commandname, object args)
        {
        }

        public virtual void BuildData()
        {
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class VALVARIAViewModelCommand
    {
        public VALVARIAViewModelCommand(string name)
        {
            Name = name;
            Output = new VALVARIACommandComplexResult();
        }

        public string Name { get; private set; }

        public VALVARIACommandComplexResult Output { get; private set; }
    }

    public class VALVARIACommandGeneralResult
    {
        public object Parameter { get; set; }

        public object Result { get; set; }
    }

    public class VALVARIACommandComplexResult
    {
        public VALVARIACommandComplexResult()
        {
            Parameters = new List<object>();
            Results = new List<object>();
        }

        public List<object> Parameters { get; private set; }

        public object Results { get; set; }

        public void AddParameter(object parameter)
        {
            Parameters.Add(parameter);
        }
    }
}

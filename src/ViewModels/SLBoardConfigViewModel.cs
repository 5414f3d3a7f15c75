/*
 * Lets the user pick a board type and a title target name for one SLBoardModel, and writes each
 * choice straight back into that model. The outer view model builds one SLBoardTypeViewModel per
 * type the manager reports, and all of them share the same model. It then selects the entry
 * matching the model's current type, or the first entry. Each type view model loads its own list
 * of names from the manager and preselects the model's current name. Changing the selected type
 * copies that type and its selected name into the model, while changing a name inside a type
 * reaches the model only while that type is the model's type.
 */
using BraleLin.Models;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BraleLin.ViewModels
{
    internal class SLBoardConfigViewModel : ViewModelBase
    {
        public static readonly PropertyData SelectedSLBoardTypeProperty = RegisterProperty(
            nameof(SelectedSLBoardType), typeof(SLBoardTypeViewModel), null,
            (sender, e) => ((SLBoardConfigViewModel)sender).OnSelectedSLBoardTypeChanged()
            );
        public static readonly PropertyData BoardModelProperty = RegisterProperty(
            nameof(BoardModel), typeof(SLBoardModel));

        private readonly ObservableCollection<SLBoardTypeViewModel> _slBoardTypes =
            new ObservableCollection<SLBoardTypeViewModel>();

        private SLBoardsManager _slBoardMgr;

        public IReadOnlyCollection<SLBoardTypeViewModel> SLBoardTypes => _slBoardTypes;

        public SLBoardTypeViewModel SelectedSLBoardType
        {
            get { return GetValue<SLBoardTypeViewModel>(SelectedSLBoardTypeProperty); }
            set { SetValue(SelectedSLBoardTypeProperty, value); }

        }

        /// <summary>
        /// Copies the newly selected type, and the name that type's view model has chosen, into the
        /// model. When the selection or its name is null, the ?? keeps the model's existing value
        /// instead of clearing it.
        /// </summary>
        private void OnSelectedSLBoardTypeChanged()
        {
            BoardModel.BoardType = SelectedSLBoardType?.SLBoardType ?? BoardModel.BoardType;
            BoardModel.TitleTargetName = SelectedSLBoardType?.SelectedTitleTargetName ?? BoardModel.TitleTargetName;
        }

        public SLBoardModel BoardModel
        {
            get { return GetValue<SLBoardModel>(BoardModelProperty); }
            private set { SetValue(BoardModelProperty, value); }
        }

        public SLBoardConfigViewModel(SLBoardModel boardModel, SLBoardsManager slBoardManager)
        {
            Argument.IsNotNull(nameof(boardModel), boardModel);
            Argument.IsNotNull(nameof(slBoardManager), slBoardManager);

            _slBoardMgr = slBoardManager;

            BoardModel = boardModel;

            // Must run after BoardModel is set, because each created type view model receives
            // BoardModel. It must also run before the selection below, which searches the filled
            // list.
            FillBoardTypes();

            // Prefers the entry whose type equals the model's current type. If none matches, it
            // falls back to the first entry, or to null when the manager offered no types.
            // Assigning a non-null entry here fires OnSelectedSLBoardTypeChanged, so a fallback
            // choice is written into the model.
            SelectedSLBoardType = _slBoardTypes.FirstOrDefault(t => t.SLBoardType == BoardModel.BoardType) ??
                (_slBoardTypes.Count > 0 ? _slBoardTypes[0] : null);
        }

        private void FillBoardTypes()
        {
            foreach (var b in _slBoardMgr.GetAvailableBoardTypes())
            {
                _slBoardTypes.Add(new SLBoardTypeViewModel(BoardModel, b, _slBoardMgr));
            }
        }
    }

    internal class SLBoardTypeViewModel : ViewModelBase
    {
        public static readonly PropertyData SLBoardTypeProperty = RegisterProperty(
            nameof(SLBoardType), typeof(SLBoardsManager.enumBoardType), 
            null,
            (sender, e) => ((SLBoardTypeViewModel)sender).OnSLBoardTypeChanged()
            );
        public static readonly PropertyData SelectedTitleTargetNameProperty = RegisterProperty(
            nameof(SelectedTitleTargetName), typeof(string), 
            null, 
            (sender, e) => ((SLBoardTypeViewModel)sender).OnSelectedTitleTargetNameChanged()
            );
        public static readonly PropertyData BoardModelProperty = RegisterProperty(
            nameof(BoardModel), typeof(SLBoardModel), 
            null,
            (sender, e) => ((SLBoardTypeViewModel)sender).OnBoardModelChanged());
        private readonly ObservableCollection<string> _titleTargetNames = new ObservableCollection<string>();

        private SLBoardsManager _slBoardsMgr;

        public IReadOnlyCollection<string> TitleTargetNames => _titleTargetNames;

        public SLBoardsManager.enumBoardType SLBoardType
        {
            get { return GetValue<SLBoardsManager.enumBoardType>(SLBoardTypeProperty); }
            private set { SetValue(SLBoardTypeProperty, value); }
        }

        private void OnSLBoardTypeChanged()
        {
            FillTitleTargetNames();
        }

        public string SelectedTitleTargetName
        {
            get { return GetValue<string>(SelectedTitleTargetNameProperty); }
            set { SetValue(SelectedTitleTargetNameProperty, value); }
        }

        /// <summary>
        /// Every type view model shares the same model. Without this type check, a name chosen in a
        /// type the model isn't using would overwrite the model's name. A null selection keeps the
        /// model's current name.
        /// </summary>
        private void OnSelectedTitleTargetNameChanged()
        {
            if (SLBoardType == BoardModel.BoardType)
                BoardModel.TitleTargetName = SelectedTitleTargetName ?? BoardModel.TitleTargetName;
        }

        public SLBoardModel BoardModel
        {
            get { return GetValue<SLBoardModel>(BoardModelProperty); }
            private set { SetValue(BoardModelProperty, value); }
        }

        private void OnBoardModelChanged()
        {
            // Preselects the model's current name if this type's list holds it, otherwise the
            // first name, otherwise null. It relies on the list having already been filled for
            // SLBoardType.
            SelectedTitleTargetName = _titleTargetNames.FirstOrDefault(t => t == BoardModel.TitleTargetName) ?? (_titleTargetNames.Count > 0 ? _titleTargetNames[0] : null);
        }

        public SLBoardTypeViewModel(SLBoardModel boardModel, SLBoardsManager.enumBoardType boardType ,SLBoardsManager slBoardsManager)
        {
            Argument.IsNotNull(nameof(boardModel), boardModel);
            Argument.IsNotNull(nameof(slBoardsManager), slBoardsManager);

            // Assigned before SLBoardType, because setting that property runs
            // FillTitleTargetNames, which calls this manager.
            _slBoardsMgr = slBoardsManager;

            SLBoardType = boardType;

            // Set last, so that OnBoardModelChanged searches a name list already filled for this
            // type.
            BoardModel = boardModel;

        }

        private void FillTitleTargetNames()
        {
            // Cleared first so that a repeated type change replaces the names instead of appending
            // to them.
            _titleTargetNames.Clear();
            foreach (var b in _slBoardsMgr.GetAvailableTitleTargetNames(SLBoardType))
            {
                _titleTargetNames.Add(b);
            }
        }
    }
}

// Stand-in for the UnityEngine.UI.Extensions menu system: a stack of menus (MenuManager, Menu<T>, SimpleMenu<T>);
// opening a menu shows it on top and hides the one beneath, closing the top one shows the one beneath again.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI.Extensions
{
    public abstract class Menu : MonoBehaviour
    {
        public bool DestroyWhenClosed = true;
        public bool DisableMenusUnderneath = true;
        public virtual void OnBackPressed() => MenuManager.Instance?.CloseTopMenu();
    }

    public abstract class Menu<T> : Menu where T : Menu<T>
    {
        public static T Instance { get; private set; }
        protected virtual void Awake() => Instance = (T)this;
        protected virtual void OnDestroy() { if (Instance == this) Instance = null; }

        protected static void Open()
        {
            if (Instance == null) MenuManager.Instance.CreateInstance<T>();
            MenuManager.Instance.OpenMenu(Instance);
        }

        protected static void Close()
        {
            if (Instance != null) MenuManager.Instance.CloseMenu(Instance);
        }
    }

    public abstract class SimpleMenu<T> : Menu<T> where T : SimpleMenu<T>
    {
        public static void Show() => Open();
        public static void Hide() => Close();
    }

    public class MenuManager : MonoBehaviour
    {
        public Menu[] MenuScreens = new Menu[0];
        readonly Stack<Menu> _menuStack = new Stack<Menu>();
        public static MenuManager Instance { get; private set; }
        public Menu TopMenu => _menuStack.Count > 0 ? _menuStack.Peek() : null;

        protected virtual void Awake() => Instance = this;
        protected virtual void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Instantiates the menu prefab of that type from MenuScreens under the manager.</summary>
        public void CreateInstance<T>() where T : Menu
        {
            Menu prefab = MenuScreens.FirstOrDefault(m => m is T);
            if (prefab == null) { Debug.LogError($"MenuManager: no menu of type {typeof(T).Name}"); return; }
            Instantiate(prefab, transform);
        }

        public void OpenMenu(Menu instance)
        {
            if (instance == null) return;
            if (_menuStack.Count > 0 && _menuStack.Peek() == instance) { instance.gameObject.SetActive(true); return; }
            if (_menuStack.Count > 0 && instance.DisableMenusUnderneath)
                foreach (Menu menu in _menuStack) { if (menu != null) menu.gameObject.SetActive(false); if (menu != null && menu.DisableMenusUnderneath) break; }
            instance.gameObject.SetActive(true);
            _menuStack.Push(instance);
        }

        public void CloseMenu(Menu menu)
        {
            if (_menuStack.Count == 0 || _menuStack.Peek() != menu)
            {
                Debug.LogError($"{menu?.GetType().Name} cannot be closed because it is not on top of stack");
                return;
            }
            CloseTopMenu();
        }

        public void CloseTopMenu()
        {
            if (_menuStack.Count == 0) return;
            Menu top = _menuStack.Pop();
            if (top.DestroyWhenClosed) Destroy(top.gameObject);
            else top.gameObject.SetActive(false);
            foreach (Menu menu in _menuStack)
            {
                if (menu == null) continue;
                menu.gameObject.SetActive(true);
                if (menu.DisableMenusUnderneath) break;
            }
        }
    }
}

// Stand-in for the Unity engine: GameObject (components, active flag, Find with scene placeholders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActive = true, mPlaceholder, mInScene, mDontDestroy;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }

        // placeholder: stands for scene or prefab content that is not written; inScene: false for prefab assets.
        internal GameObject(string name, bool placeholder, bool inScene)
        {
            this.name = name;
            mPlaceholder = placeholder;
            mInScene = inScene;
            var t = new RectTransform();
            t.mGameObject = this;
            mComponents.Add(t);
            if (inScene) EngineLoop.sRoots.Add(this);
        }

        public Transform transform { get { return (Transform)mComponents[0]; } }
        public bool activeSelf { get { return mActive; } }
        public bool activeInHierarchy
        {
            get { return mActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            mActive = value;
            if (value && mInScene && activeInHierarchy) EngineLoop.awakeTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.mGameObject = this;
            mComponents.Add(c);
            if (mInScene) EngineLoop.added(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
                if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
            if (!mPlaceholder) return null;
            // A placeholder gets a blank component of the asked type (a concrete one for a base type).
            if (type == typeof(Renderer)) type = typeof(SpriteRenderer);
            if (type.IsAbstract || type.IsInterface || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
                return null;
            Component added = AddComponent(type);
            if (added is SpriteRenderer) ((SpriteRenderer)added).sprite = Resources.BlankSprite;
            return added;
        }

        // The first active object of that name in the scene; a blank placeholder root when there is none.
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.sceneObjects(true))
                if (go.name == name) return go;
            return new GameObject(name, true, true);
        }
    }
}

/*
 * Provides three lazy singleton bases. EZSingleton serves plain classes, building the instance by
 * reflection under a double-checked lock. MonoSingleton serves components, reusing an object
 * already in the scene or creating a persistent one. Singleton creates T with new on first
 * Instance access and runs Init from its constructor.
 */
using System;
using System.Reflection;
using UnityEngine;
using DaldeZo.VelsaTec.Logs;

namespace DaldeZo.VelsaTec.Common.Manager
{
    /// <summary>
    /// 普通类简化型单例模式,写成类型直接继承单例类就可以了
    /// </summary>
    public class EZSingleton<T> where T : class
    {
        private static T _instance;
        private static readonly object objlock = new object();

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (objlock)
                    {
                        if (_instance == null)
                        {
                            // GetConstructors lists only public constructors, so T must declare
                            // all its constructors non-public. Any public one, including an
                            // implicit default constructor, throws here.
                            var ctors = typeof(T).GetConstructors();
                            if (ctors.Length != 0)
                            {
                                throw new InvalidOperationException(string.Format("{0} has at least Constructors", typeof(T).Name));
                            }
                            // Passing true lets Activator call the non-public parameterless
                            // constructor.
                            _instance = (T)Activator.CreateInstance(typeof(T), true);
                        }
                    }
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// Mono型简化型单例模式,写成类型直接继承单例类就可以了
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;
        private static object _lock = new object();

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = (T)FindObjectOfType(typeof(T));

                        // When several instances exist, the first one found is returned and
                        // nothing is created.
                        if (FindObjectsOfType(typeof(T)).Length > 1)
                        {
                            return _instance;
                        }

                        if (_instance == null)
                        {
                            GameObject singleton = new GameObject();
                            _instance = singleton.AddComponent<T>();
                            singleton.name = "(singleton) " + typeof(T).ToString();

                            // The created object survives scene loads, so the cached instance
                            // stays valid across scenes.
                            DontDestroyOnLoad(singleton);
                        }
                    }

                    return _instance;
                }
            }
        }
    }


    public abstract class Singleton<T> where T : class, new()
    {
        protected static T _instance;
        public static T Instance
        {
            get
            {
                // _instance is assigned only after new T() returns, so the constructor's check
                // below passes on this first creation.
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }
        protected Singleton()
        {
            // Any later new T() while an instance exists throws. Init runs from this base
            // constructor, before the derived class's constructor body.
            if (_instance != null)
            {
                throw new Exception(typeof(T).ToString() + "的单例实体已经存在了");
            }
            Init();
        }

        public virtual void Init() { }
    }
}

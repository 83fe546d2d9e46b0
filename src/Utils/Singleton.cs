/*
 * A singleton for plain classes whose one instance is built by the static initializer through T's
 * parameterless constructor.
 */
namespace Utils {
    public abstract class Singleton<T> where T : Singleton<T>, new() {
        protected static T instance = new T();

        public static T Instance {
            get { return instance; }
        }

        protected Singleton() { }
    }
}

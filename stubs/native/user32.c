/* Stand-in for user32.dll's PostMessage under Mono, which has no user32. It hands the message to
   Mono's Windows Forms queue by calling the internal static
   System.Windows.Forms.XplatUI.PostMessage(IntPtr, Msg, IntPtr, IntPtr) through the embedding API
   that the mono executable exports. Called from managed code, so the thread is already attached. */
#include <dlfcn.h>

typedef void *(*Fn)();

static Fn Mono(const char *name)
{
    return (Fn)dlsym(RTLD_DEFAULT, name);
}

int PostMessage(void *hWnd, int msg, void *wParam, void *lParam)
{
    static void *method;
    if (!method)
    {
        void *image = Mono("mono_image_loaded")("System.Windows.Forms");
        void *klass = Mono("mono_class_from_name")(image, "System.Windows.Forms", "XplatUI");
        method = Mono("mono_class_get_method_from_name")(klass, "PostMessage", 4);
    }
    void *args[] = { &hWnd, &msg, &wParam, &lParam };
    return *(char *)Mono("mono_object_unbox")(Mono("mono_runtime_invoke")(method, 0, args, 0));
}

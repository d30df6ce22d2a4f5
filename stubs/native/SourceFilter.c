/* Stand-in for SourceFilter.dll, the native push-source filter: CreateOne returns the COM pointer
   of a new push source made by the DirectShowLib stand-in, which hands over its factory when it
   loads. */
typedef void *(*factory_fn)(void);

static factory_fn factory;

void SetFactory(factory_fn f)
{
    factory = f;
}

void *CreateOne(void)
{
    return factory();
}

namespace LWPlatform
{
    /*!  A delegate that describe the method that will be assigned to process the exit of the Platform.
     * */
    public delegate void ApplicationExit();
}

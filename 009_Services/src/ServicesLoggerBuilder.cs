namespace Services
{
    /// <summary>
    /// Loggers of the services, named after the class that asks, as MisalioCoreLoggerBuilder.Get does.
    /// </summary>
    public class ServicesLoggerBuilder : MisalioCoreLoggerBuilder
    {
    }
}

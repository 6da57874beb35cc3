<?xml version="1.0" encoding="utf-8"?>
<!-- Technician's appointments (technicianReport/technician from ReportProvider.GetAppointmentReport)
     to the layout markup that ReportHelper.SaveReportAsPdfOrXps loads into the report renderer: one
     section per technician with a table of the appointments. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
    <xsl:output method="xml" encoding="utf-8" indent="yes" />

    <xsl:template match="/">
        <report title="Termine">
            <xsl:apply-templates select="technicianReport/technician" />
        </report>
    </xsl:template>

    <xsl:template match="technician">
        <section>
            <heading level="1">Termine</heading>
            <paragraph>Techniker: <xsl:value-of select="concat(name, ' ', firstname)" />
                <xsl:if test="string(phone)">, Tel. <xsl:value-of select="phone" /></xsl:if>
                <xsl:if test="string(fax)">, Fax <xsl:value-of select="fax" /></xsl:if>
                <xsl:if test="string(email)">, E-Mail <xsl:value-of select="email" /></xsl:if>
            </paragraph>
            <table>
                <row header="true">
                    <cell>Termin</cell>
                    <cell>Beschreibung</cell>
                    <cell>Notizen</cell>
                    <cell>Objekt</cell>
                    <cell>Adresse</cell>
                    <cell>Digicode</cell>
                    <cell>Ansprechpartner</cell>
                    <cell>Telefon</cell>
                </row>
                <xsl:apply-templates select="appointments/appointment" />
            </table>
        </section>
    </xsl:template>

    <!-- The appointment's folder comes as property, each parent folder nested inside it up to the
         customer: the object is named from the customer down, address and contact are the nearest
         folder's that has one. -->
    <xsl:template match="appointment">
        <xsl:variable name="address" select="(property/descendant-or-self::property[normalize-space(address)])[1]/address" />
        <xsl:variable name="contact" select="(property/descendant-or-self::property/contactpeople/contactperson)[1]" />
        <row>
            <cell><xsl:value-of select="concat(substring(startdate, 9, 2), '.', substring(startdate, 6, 2), '.', substring(startdate, 1, 4), ' ', substring(startdate, 12, 5))" /></cell>
            <cell><xsl:value-of select="description" /></cell>
            <cell><xsl:value-of select="notes" /></cell>
            <cell>
                <xsl:for-each select="property/descendant-or-self::property">
                    <xsl:sort select="count(ancestor::property)" data-type="number" order="descending" />
                    <xsl:value-of select="name" />
                    <xsl:if test="position() != last()"> - </xsl:if>
                </xsl:for-each>
            </cell>
            <cell><xsl:for-each select="$address/street1[string()] | $address/street2[string()]"><xsl:value-of select="concat(., ', ')" /></xsl:for-each><xsl:value-of select="normalize-space(concat($address/zip, ' ', $address/city))" /></cell>
            <cell><xsl:value-of select="$address/digicode" /></cell>
            <cell><xsl:value-of select="concat($contact/name, ' ', $contact/firstname)" /></cell>
            <cell><xsl:value-of select="$contact/phone" /></cell>
        </row>
    </xsl:template>
</xsl:stylesheet>

<?xml version="1.0" encoding="utf-8"?>
<!-- Customer report (customers/customer from ReportProvider.CreateCustomerReport) to the layout
     markup that ReportHelper.SaveReportAsPdfOrXps loads into the report renderer: a report of
     sections (one per customer, nested one per property) holding headings, paragraphs and tables. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
    <xsl:output method="xml" encoding="utf-8" indent="yes" />

    <xsl:template match="/">
        <report title="Kundenbericht">
            <xsl:apply-templates select="customers/customer" />
        </report>
    </xsl:template>

    <xsl:template match="customer">
        <section>
            <heading level="1">Kunde: <xsl:value-of select="name" /></heading>
            <xsl:apply-templates select="contactpeople/contactperson | address" />
            <xsl:apply-templates select="properties/property" />
        </section>
    </xsl:template>

    <xsl:template match="property">
        <section>
            <heading level="2">Objekt: <xsl:value-of select="name" /></heading>
            <xsl:apply-templates select="contactpeople/contactperson | address | receivers/receiver" />
        </section>
    </xsl:template>

    <xsl:template match="contactperson">
        <paragraph>Ansprechpartner: <xsl:value-of select="concat(name, ' ', firstname)" />
            <xsl:if test="string(phone)">, Tel. <xsl:value-of select="phone" /></xsl:if>
            <xsl:if test="string(fax)">, Fax <xsl:value-of select="fax" /></xsl:if>
            <xsl:if test="string(email)">, E-Mail <xsl:value-of select="email" /></xsl:if>
        </paragraph>
    </xsl:template>

    <!-- An empty address (none entered) gives no paragraph. -->
    <xsl:template match="address[normalize-space()]">
        <paragraph>Adresse: <xsl:for-each select="street1[string()] | street2[string()]"><xsl:value-of select="concat(., ', ')" /></xsl:for-each>
            <xsl:value-of select="normalize-space(concat(zip, ' ', city))" />
            <xsl:if test="string(digicode)">, Digicode <xsl:value-of select="digicode" /></xsl:if>
        </paragraph>
    </xsl:template>

    <xsl:template match="address" />

    <xsl:template match="receiver">
        <heading level="3">
            <xsl:if test="isRfid = 1">Leser: </xsl:if>
            <xsl:if test="isRfid != 1">Empfänger: </xsl:if>
            <xsl:value-of select="name" />
            <xsl:if test="enabled = 0"> (gesperrt)</xsl:if>
        </heading>
        <!-- relaisAEnabled etc. is 0 when the relay is switched off. -->
        <paragraph>Relais: <xsl:for-each select="relaisA | relaisB | relaisC | relaisD">
                <xsl:value-of select="." />
                <xsl:if test="../*[name() = concat(name(current()), 'Enabled')] = 0"> (gesperrt)</xsl:if>
                <xsl:if test="position() != last()">; </xsl:if>
            </xsl:for-each>
        </paragraph>
        <xsl:if test="transmitters/transmitter">
            <table>
                <row header="true">
                    <cell><xsl:if test="isRfid = 1">Transponder</xsl:if><xsl:if test="isRfid != 1">Sender</xsl:if></cell>
                    <cell>Seriennr.</cell>
                    <cell>Seriennr. RFID</cell>
                    <cell>Orig.-Seriennr.</cell>
                    <cell>IRP</cell>
                    <cell>IRP RFID</cell>
                    <cell>Taste 1</cell>
                    <cell>Taste 2</cell>
                    <cell>Taste 3</cell>
                    <cell>Taste 4</cell>
                </row>
                <xsl:apply-templates select="transmitters/transmitter" />
            </table>
        </xsl:if>
    </xsl:template>

    <xsl:template match="transmitter">
        <row>
            <xsl:for-each select="name | serialNo | serialNoRfid | originalSerialNo | irp | irpRfid">
                <cell><xsl:value-of select="." /></cell>
            </xsl:for-each>
            <xsl:apply-templates select="key1relais | key2relais | key3relais | key4relais" mode="key" />
        </row>
    </xsl:template>

    <!-- keyNrelais holds the relay as 0..3 (A..D), keyNon true or false; no relay leaves the cell empty. -->
    <xsl:template match="*" mode="key">
        <xsl:variable name="on" select="../*[name() = concat(substring-before(name(current()), 'relais'), 'on')]" />
        <cell>
            <xsl:if test="string(.)">
                <xsl:value-of select="substring('ABCD', . + 1, 1)" />
                <xsl:if test="$on = 'true'"> An</xsl:if>
                <xsl:if test="$on = 'false'"> Aus</xsl:if>
            </xsl:if>
        </cell>
    </xsl:template>
</xsl:stylesheet>
